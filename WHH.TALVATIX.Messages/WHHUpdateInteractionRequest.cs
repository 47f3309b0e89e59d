/*
 * Defines the update-interaction message, exported to MEF with its MessageRegistry type, carrying
 * organization, case, Acceptance and notes. Unlike in the resolution request, Acceptance here is a
 * string rather than a bool.
 */
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Core;

namespace WHH.TALVATIX.Messages
{
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.WHHUpdateInteractionRequest)]
    [DataContract]
    public class WHHUpdateInteractionRequest : MessageBase
    {
        [DataMember]
        public string OrganizationName { get; set; }

        [DataMember]
        public string CaseId { get; set; }

        [DataMember]
        public string Acceptance { get; set; }

        [DataMember]
        public string AcceptanceNotes { get; set; }
    }
}
