namespace DALNOVANRest.WebApi
{
    using System;
    using System.Web;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Dynamic;
    using Newtonsoft.Json;

    public class LogSettings
    {
        public string Org { get; set; }
        public string ConfigFieldName { get; set; }
        /// <summary>
        /// CallingMethod
        /// </summary>
        public string callingMethod { get; set; }
        public Guid UserId { get; set; }
    }

    public class CreateCRMLogEntryResponse
    {
        public string MessageId { get; set; }

        public Guid crme_loggingId { get; set; }
    }

    /// <summary>
    /// Exception with the three usual constructors. The two-argument form keeps the original cause
    /// as InnerException.
    /// </summary>
    public class VIMTTimeOutExeption : Exception
    {
        /// <summary>
        /// VIMTTimeOutExeption
        /// </summary>
        public VIMTTimeOutExeption()
        {

        }
        /// <summary>
        /// VIMTTimeOutExeption
        /// </summary>
        public VIMTTimeOutExeption(string message)
            : base (message)
        {

        }

        /// <summary>
        /// VIMTTimeOutExeption
        /// </summary>
        public VIMTTimeOutExeption(string message, Exception inner)
            : base(message, inner)
        {

        }
    }

    public class MessagePayload
    {
        public string MessageId { get; set; }

        public string MessageType { get; set; }
        public bool IsQueued { get; set; }
  
        public string Message { get; set; }


    }

    /// <summary>
    /// Target address and credentials passed with each call. The tests set TargetURL to the same
    /// string they turn into the Uri.
    /// </summary>
    public class WebServiceDetails
    {
        public string WSUserName { get; set; }
        public string Password { get; set; }
        public string TargetURL { get; set; }
    }
}
