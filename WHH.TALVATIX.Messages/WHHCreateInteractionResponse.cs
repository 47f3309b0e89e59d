/*
 * Defines the reply to a create-interaction request, exported to MEF under its MessageRegistry
 * type. It returns an InteractionID, or reports an error through ExceptionOccurred and
 * ExceptionMessage.
 */
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Core;

namespace WHH.TALVATIX.Messages
{
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.WHHCreateInteractionResponse)]
    [DataContract]
    public class WHHCreateInteractionResponse : MessageBase
    {
        [DataMember]
        public string InteractionID { get; set; }
        [DataMember]
        public bool ExceptionOccurred { get; set; }
        [DataMember]
        public string ExceptionMessage { get; set; }
    }
}
