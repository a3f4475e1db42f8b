using System;
using System.Collections.Generic;
using System.Linq;

namespace RalmeTra.Models
{
    /// <summary>
    /// When asking something from an API, this will help you to iterae over it, rather then create a lot of classes. <br />
    /// Type parameter should be set as a single object type. (when the data will be IList, the type of one element should be shown).
    /// </summary>
    /// <typeparam name="T">Type of the object</typeparam>
    public class DataAnswer<T> : Answer
    {
        /// <summary>
        /// Single payload object; Success and ResultMsg come from Answer.
        /// </summary>
        public T Data { get; set; }
    }
    
    /// <summary>
    /// When asking something from an API, this will help you to iterae over it, rather then create a lot of classes. <br />
    /// Type parameter should be set as a single object type. (when the data will be IList, the type of one element should be shown).
    /// </summary>
    /// <typeparam name="T">Type of the object</typeparam>
    public class DataListAnswer<T>: Answer
    {
        /// <summary>
        /// Data in the Json. Same as the type value in the class constructor. 
        /// </summary>
        public IList<T> Data { get; set; }
    }

    /// <summary>
    /// Class, used with Dataclasses <see cref="DataAnswer"/> and <see cref="DataListAnswer{T}"/> that process answers from API.
    /// Should contain the simple values to wait from Central. 
    /// </summary>
    public class Answer
    {
        /// <summary>
        /// Shows if the API call was sucessfull or not.
        /// </summary>
        public bool Success { get; set; } = true;
        /// <summary>
        /// Success defaults to true, so a response without that field deserializes as successful.
        /// </summary>
        public string ResultMsg { get; set; }
    }
}
