/*
 * Defines the serializable message that carries a new interaction's case, complaint, SLA, contact
 * and proxy details onto the service bus. The Export attribute registers it with MEF under
 * IMessageBase. The bus uses the MessageType metadata, taken from the MessageRegistry constant, to
 * associate incoming messages with this class. DataContract serialization covers only members
 * marked DataMember. Members marked IsRequired must be present when the message is deserialized,
 * or deserialization fails.
 */
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Core;

namespace WHH.TALVATIX.Messages
{
    /// <summary>
    /// This is the main message class containing all the information from the VIMT about a new Interaction
    /// </summary>
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.WHHCreateInteractionRequest)]
    [DataContract]
    public class WHHCreateInteractionRequest : MessageBase
    {
        #region Required Inputs

        /// <summary>
        /// Only six members in this region carry IsRequired: OrganizationName, CaseId, CaseNumber,
        /// VIEWS_Facility__c, WHVAHotline_Comments__c and VIEWS_Relationship_to_Veteran_. Every
        /// other member may be missing from the payload.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string OrganizationName { get; set; }

        [DataMember(IsRequired = true)]
        public string CaseId { get; set; }

        /// <summary>
        /// Because this is an int, a value of zero that is present still satisfies IsRequired. The
        /// check is only that the element exists.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int CaseNumber { get; set; }

        /// <summary>
        /// Dates and times in this class are plain strings, so no format is checked when the
        /// message is written or read.
        /// </summary>
        [DataMember]
        public string CreatedDate { get; set; }

        [DataMember(IsRequired = true)]
        public string VIEWS_Facility__c { get; set; }

        [DataMember]
        public string SENSITIVE_WHVAHotline_Subject__c { get; set; }

        [DataMember(IsRequired = true)]
        public string WHVAHotline_Comments__c { get; set; }

        [DataMember]
        public string OCR_Notes { get; set; }

        [DataMember]
        public string WHVAHotline_SLA_Start_Date_Tim { get; set; }

        /// <summary>
        /// Optional ints and bools such as this one fall back to 0 or false when absent, so a
        /// missing value cannot be told from an explicit zero or false.
        /// </summary>
        [DataMember]
        public int WHVAHotline_SLA_Business_Days__c { get; set; }

        [DataMember]
        public string VIEWS_SLA_End_Date_DateTime__c { get; set; }

        [DataMember]
        public int Days_Until_SLA_Overdue__c { get; set; }

        [DataMember]
        public string VIEWS_Tier_1_Complaint_Category__c { get; set; }

        [DataMember]
        public string VIEWS_Complaint_Category_Description__c { get; set; }

        [DataMember]
        public string Short_Description__c { get; set; }

        [DataMember]
        public string Owner { get; set; }

        [DataMember]
        public string LastModifiedBy { get; set; }

        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public string WHVAHotline_Priority_One_High__c { get; set; }

        [DataMember]
        public bool PriorityOne_Indicator { get; set; }

        [DataMember]
        public string WH_VA_Hotline_Reason_Priority__c { get; set; }

        [DataMember]
        public string Secondary_Phone__c { get; set; }

        [DataMember]
        public string WHHotline_Other_Location__c { get; set; }

        [DataMember]
        public string Views_Administration__c { get; set; }

        [DataMember]
        public string Secondary_Email__c { get; set; }

        [DataMember]
        public string RecordType { get; set; }

        [DataMember]
        public string VIEWS_Other_Relationship_Informtation__c { get; set; }

        [DataMember(IsRequired = true)]
        public string VIEWS_Relationship_to_Veteran_ { get; set; }

        [DataMember]
        public bool Anonymous__c { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Phone { get; set; }

        [DataMember]
        public string Birthdate { get; set; }

        /// <summary>
        /// The _Proxy members are a separate set of name, email and phone fields from those above,
        /// and nothing in this class ties the two sets together.
        /// </summary>
        [DataMember]
        public string FirstName_Proxy { get; set; }

        [DataMember]
        public string LastName_Proxy { get; set; }

        [DataMember]
        public string Email_Proxy { get; set; }

        [DataMember]
        public string Phone_Proxy { get; set; }

        [DataMember]
        public string SecondaryPhone_Proxy { get; set; }

        [DataMember]
        public string PreferredEmail_Proxy { get; set; }

        [DataMember]
        public string Internal_OCR_DueDate { get; set; }

        [DataMember]
        public string VISN { get; set; }

        [DataMember]
        public string Social { get; set; }

        [DataMember]
        public string ICN { get; set; }
        #endregion

    }
}
