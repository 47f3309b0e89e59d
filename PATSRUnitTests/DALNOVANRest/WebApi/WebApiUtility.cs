namespace DALNOVANRest.WebApi
{
    using System;
    using System.Web;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Dynamic;
    using System.Text;
    using System.Threading.Tasks;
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

    /// <summary>
    /// Client of the bus gateway: sends a message under its registered name and reads the reply.
    /// </summary>
    public static class WebApiUtility
    {
        /// <summary>
        /// Posts the request, as the Message of a MessagePayload whose MessageType is messageName, to
        /// uri with the credentials of webServiceDetails, and returns the reply's Message read as T.
        /// An error reply is thrown as an exception carrying its text; a timeout as VIMTTimeOutExeption.
        /// </summary>
        public static T SendReceive<T>(Uri uri, string messageName, object request, LogSettings logSettings, WebServiceDetails webServiceDetails)
        {
            var payload = new MessagePayload
            {
                MessageType = messageName,
                Message = JsonConvert.SerializeObject(request, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })
            };
            using (var client = new HttpClient())
            {
                string credentials = webServiceDetails.WSUserName + ":" + webServiceDetails.Password;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
                HttpResponseMessage reply;
                try
                {
                    reply = client.PostAsync(uri, new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json")).Result;
                }
                catch (AggregateException e) when (e.InnerException is TaskCanceledException)
                {
                    throw new VIMTTimeOutExeption(string.Format("{0} did not answer {1} in time.", uri, messageName), e.InnerException);
                }
                string body = reply.Content.ReadAsStringAsync().Result;
                if (!reply.IsSuccessStatusCode)
                {
                    throw new HttpRequestException(string.Format("{0} refused {1}: {2}", uri, messageName, body));
                }
                return JsonConvert.DeserializeObject<T>(JsonConvert.DeserializeObject<MessagePayload>(body).Message);
            }
        }
    }
}
