/*
 * Bus message exported under the RetrieveFromS3Request key whose only payload is an
 * OrganizationName, the same field name that CreateInteractionRequest and HeaderInfo use.
 */
using System.Runtime.Serialization;
using System.ComponentModel.Composition;
using DALNOVAN.Integration.Servicebus.Core;
using DALNOVAN.Integration.Servicebus.Extensions;

namespace Obvetra.TALVATIX.Messages
{
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.RetrieveFromS3Request)]
    [DataContract]
    public class RetrieveFromS3Request : MessageBaseExtensions
    {
        [DataMember]
        public string OrganizationName { get; set; }
    }
}
