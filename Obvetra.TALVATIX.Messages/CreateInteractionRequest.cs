/*
 * Carries the data for creating one interaction as a bus message. It is exported through MEF under
 * the IMessageBase contract, with its MessageType metadata taken from MessageRegistry, and
 * serialized as a data contract.
 */
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Core;
using DALNOVAN.Integration.Servicebus.Extensions;

namespace Obvetra.TALVATIX.Messages
{
    /// <summary>
    /// The metadata value must match the key a receiver looks up to pick this type.
    /// </summary>
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.CreateInteractionRequest)]
    [DataContract]
    public class CreateInteractionRequest : MessageBaseExtensions
    {
        /// <summary>
        /// Every field, including dates, scores and the callback number, is a plain string, so no
        /// format is checked or converted here and consumers get exactly the text the sender wrote.
        /// </summary>
        [DataMember]
        public string OrganizationName { get; set; }
        [DataMember]
        public string ContactFirstName { get; set; }
        [DataMember]
        public string ContactLastName { get; set; }
        [DataMember]
        public string DateOfContact { get; set; }
        [DataMember]
        public string SurveyID { get; set; }
        [DataMember]
        public string LastFour { get; set; }
        [DataMember]
        public string CallbackNumber { get; set; }
        [DataMember]
        public string ExperienceScore { get; set; }
        [DataMember]
        public string ExperienceComments { get; set; }
        [DataMember]
        public string SurveyLink { get; set; }
        [DataMember]
        public string ContactEmail { get; set; }
        [DataMember]
        public string DateOfBirth { get; set; }
        [DataMember]
        public string FeedbackType { get; set; }
        [DataMember]
        public string StationID { get; set; }
        [DataMember]
        public string AlertType { get; set; }
        [DataMember]
        public string SurveyGroup { get; set; }
    }
}
