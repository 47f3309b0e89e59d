/*
 * Reply message for creating an interaction, carrying the InteractionID plus a flag and text for
 * reporting an exception; it is exported and serialized the same way as the request.
 */
using System;
using DALNOVAN.Integration.Servicebus.Core;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Extensions;

namespace Obvetra.TALVATIX.Messages
{
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.CreateInteractionResponse)]
    [DataContract]
    public class CreateInteractionResponse : MessageBaseExtensions
    {
        [DataMember]
        public string InteractionID { get; set; }
        [DataMember]
        public Boolean ExceptionOccurred { get; set; }
        [DataMember]
        public String ExceptionMessage { get; set; }
    }
}
