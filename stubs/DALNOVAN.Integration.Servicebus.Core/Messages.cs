// Stand-in for the bus framework that the parts build on (the real one can't be had here):
// the message base types, the request/response handler base and the serializer used for retries.
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DALNOVAN.Integration.Servicebus.Core
{
    /// <summary>
    /// What every message exports itself as to MEF.
    /// </summary>
    public interface IMessageBase
    {
    }

    [DataContract]
    public abstract class MessageBase : IMessageBase
    {
        [DataMember]
        public string MessageId { get; set; }
    }

    public abstract class RequestResponseHandler
    {
        public abstract IMessageBase HandleRequestResponse(object message);
    }

    public static class SerializationExtensions
    {
        /// <summary>
        /// The object's JSON, written with the DataContract rules of its own type.
        /// </summary>
        public static string SerializeToString(this object obj)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(obj.GetType()).WriteObject(stream, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
