/*
 * Defines a serializable resolution message, exported to MEF under IMessageBase with its
 * MessageRegistry type. It names an organization and a case and carries a bool Acceptance with
 * notes, none of them required.
 */
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Core;

namespace WHH.TALVATIX.Messages
{
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.WHHResolutionRequest)]
    [DataContract]
    public class WHHResolutionRequest : MessageBase
    {
        [DataMember]
        public string OrganizationName { get; set; }

        [DataMember]
        public string CaseId { get; set; }

        [DataMember]
        public bool Acceptance { get; set; }

        [DataMember]
        public string AcceptanceNotes { get; set; }
    }
}
