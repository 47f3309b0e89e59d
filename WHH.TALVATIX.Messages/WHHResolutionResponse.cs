/*
 * Defines the reply to a resolution request, registered with MEF by its MessageRegistry type. It
 * reports failure only through ExceptionOccurred and ExceptionMessage.
 */
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Core;

namespace WHH.TALVATIX.Messages
{
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.WHHResolutionResponse)]
    [DataContract]
    public class WHHResolutionResponse : MessageBase
    {
        [DataMember]
        public bool ExceptionOccurred { get; set; }
        [DataMember]
        public string ExceptionMessage { get; set; }
    }
}
