/*
 * One error text with its language code, as listed in BadRequest.Errors.
 */
namespace RalmeTra.Models
{
    public class ErrorTranslation
    {
        public string LanguageCode { get; set; }
        public string Text { get; set; }
    }
}
