/*
 * Defines the reply to an update-interaction request, exported to MEF under its MessageRegistry
 * type. ExceptionOccurred and ExceptionMessage report any error.
 */
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Core;

namespace WHH.TALVATIX.Messages
{
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.WHHUpdateInteractionResponse)]
    [DataContract]
    public class WHHUpdateInteractionResponse : MessageBase
    {
        [DataMember]
        public bool ExceptionOccurred { get; set; }
        [DataMember]
        public string ExceptionMessage { get; set; }
    }
}
