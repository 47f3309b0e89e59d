/*
 * Defines the reply to a status update, registered with MEF by its MessageRegistry type. It
 * returns an InteractionID alongside ExceptionOccurred and ExceptionMessage for reporting failure.
 */
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Core;

namespace WHH.TALVATIX.Messages
{
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.WHHUpdateStatusResponse)]
    [DataContract]
    public class WHHUpdateStatusResponse : MessageBase
    {
        [DataMember]
        public string InteractionID { get; set; }
        [DataMember]
        public bool ExceptionOccurred { get; set; }
        [DataMember]
        public string ExceptionMessage { get; set; }
    }
}
