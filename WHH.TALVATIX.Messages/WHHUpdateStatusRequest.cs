/*
 * Defines the status-update message from the CRM: case, survey, status, disposition notes, and who
 * modified it and when. It derives from MessageBaseExtensions rather than MessageBase. It is still
 * exported to MEF as IMessageBase with its MessageRegistry type, so the bus resolves it like the
 * other messages.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Core;
using DALNOVAN.Integration.Servicebus.Extensions;

namespace WHH.TALVATIX.Messages
{
    /// <summary>
    /// This is the main message class containing all the information from the CRM about a status update.
    /// </summary>
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.WHHUpdateStatusRequest)]
    [DataContract]
    public class WHHUpdateStatusRequest : MessageBaseExtensions
    {
        [DataMember]
        public string OrganizationName { get; set; }

        [DataMember]
        public string SurveyID { get; set; }

        [DataMember]
        public string CaseId { get; set; }

        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public string DispositionNotes { get; set; }

        [DataMember]
        public string ModifiedBy { get; set; }

        /// <summary>
        /// ModifiedOn is a string, so no date format is enforced here.
        /// </summary>
        [DataMember]
        public string ModifiedOn { get; set; }
    }
}
