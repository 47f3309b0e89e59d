// Stand-in for the bus's REST gateway and the line systems behind it (neither can be had here).
// It takes a MessagePayload over HTTP, finds the message class by its MEF MessageType among the
// message assemblies beside it, reads the message with the DataContract rules, hands it to a
// RequestResponseHandlerExtensions handler (so messages with MessageLogging are logged to SQL) and
// answers with the class registered under the matching "...Response" name, carrying the MessageId.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.ReflectionModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using DALNOVAN.Integration.Servicebus.Core;
using DALNOVAN.Integration.Servicebus.Extensions;

namespace Gateway
{
    [DataContract]
    public class MessagePayload
    {
        [DataMember]
        public string MessageId { get; set; }

        [DataMember]
        public string MessageType { get; set; }

        [DataMember]
        public bool IsQueued { get; set; }

        [DataMember]
        public string Message { get; set; }
    }

    /// <summary>
    /// The line system behind the gateway: answers each request with a new response of the
    /// registered class, carrying the request's MessageId.
    /// </summary>
    public class LineHandler : RequestResponseHandlerExtensions
    {
        private readonly Type _responseType;

        public LineHandler(Type responseType)
        {
            _responseType = responseType;
        }

        public override IMessageBase LoggedRequestResponse(object message)
        {
            var response = (MessageBase)Activator.CreateInstance(_responseType);
            response.MessageId = ((MessageBase)message).MessageId;
            return response;
        }
    }

    public static class Program
    {
        public static void Main()
        {
            var catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory);
            Dictionary<string, Type> messageTypes = catalog.Parts
                .SelectMany(part => part.ExportDefinitions.Where(export => export.Metadata.ContainsKey("MessageType")),
                    (part, export) => new { Name = (string)export.Metadata["MessageType"], Type = ReflectionModelServices.GetPartType(part).Value })
                .ToDictionary(message => message.Name, message => message.Type);

            var listener = new HttpListener();
            listener.Prefixes.Add(ConfigurationManager.AppSettings["Prefix"]);
            listener.Start();
            Console.WriteLine("Gateway listening on {0} with {1} message types", ConfigurationManager.AppSettings["Prefix"], messageTypes.Count);
            while (true)
            {
                Answer(listener.GetContext(), messageTypes);
            }
        }

        /// <summary>
        /// Answers one call: the reply's payload, or status 400 with the reason as text.
        /// </summary>
        private static void Answer(HttpListenerContext context, Dictionary<string, Type> messageTypes)
        {
            string reply;
            try
            {
                var payload = (MessagePayload)Read(typeof(MessagePayload), context.Request.InputStream);
                Type requestType;
                if (!messageTypes.TryGetValue(payload.MessageType ?? "", out requestType))
                {
                    throw new ArgumentException(string.Format("Unknown MessageType '{0}'.", payload.MessageType));
                }
                object request = Read(requestType, new MemoryStream(Encoding.UTF8.GetBytes(payload.Message ?? "")));
                string responseName = payload.MessageType.Substring(0, payload.MessageType.LastIndexOf("Request")) + "Response";
                IMessageBase response = new LineHandler(messageTypes[responseName]).HandleRequestResponse(request);
                reply = new MessagePayload
                {
                    MessageId = ((MessageBase)response).MessageId,
                    MessageType = responseName,
                    Message = response.SerializeToString()
                }.SerializeToString();
                context.Response.ContentType = "application/json";
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 400;
                reply = e.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static object Read(Type type, Stream json)
        {
            return new DataContractJsonSerializer(type).ReadObject(json);
        }
    }
}
