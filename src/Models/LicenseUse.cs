/*
 * Pairs a license key with the user of that license.
 */
namespace RalmeTra.Models
{
    public class LicenseUse
    {
        public string LicenseKey { get; set; }
        public string LicenseUser { get; set; }
    }
}
