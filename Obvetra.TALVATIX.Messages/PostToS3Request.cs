/*
 * Bus message exported under the PostToS3Request key that carries only a RequestId, serialized as
 * a data contract like the other message types.
 */
using System.Runtime.Serialization;
using System.ComponentModel.Composition;
using DALNOVAN.Integration.Servicebus.Core;
using DALNOVAN.Integration.Servicebus.Extensions;

namespace Obvetra.TALVATIX.Messages
{
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.PostToS3Request)]
    [DataContract]
    public class PostToS3Request : MessageBaseExtensions
    {
        [DataMember]
        public string RequestId { get; set; }
    }
}
