using System.Runtime.Serialization;
using System.ComponentModel.Composition;

using DALNOVAN.Integration.Servicebus.Core;

namespace Iris.TALVATIX.Messages
{
    /// <summary>
    /// This message is used to indicate the request values passed to create an Interaction Record.
    /// </summary>
    [DataContract]
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.IrisCreateInteractionRequest)]
    public class IrisCreateInteractionRequest : MessageBase
    {
        /// <summary>
        /// TMS Incident Number of the Person paired with the Interaction.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string incidentNumber
        { get; set; }

        /// <summary>
        /// First Name of the Person paired with the Interaction.
        /// </summary>
        [DataMember]
        public string firstName
        { get; set; }

        /// <summary>
        /// Last Name of the Person paired with the Interaction.
        /// </summary>
        [DataMember]
        public string lastName
        { get; set; }

        /// <summary>
        /// SSN of the Person paired with the Interaction.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string ssn
        { get; set; }

        /// <summary>
        /// Details of why the Interaction occurred.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string issueText
        { get; set; }

        /// <summary>
        /// Method of contact used during the Interaction.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string methodOfContact
        { get; set; }

        /// <summary>
        /// ID associated with the method of contact.  (Phone#, Email, etc.)
        /// </summary>
        [DataMember(IsRequired = true)]
        public string methodOfContactData
        { get; set; }

        /// <summary>
        /// General relation of the Person to the Veteran paired with the Interaction.
        /// </summary>
        [DataMember]
        public string relationToVet
        { get; set; }

        /// <summary>
        /// Institution that was engaged during the Interaction.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string institution
        { get; set; }

        /// <summary>
        /// Organization to which the Interaction will be attached.
        /// </summary>
        [DataMember]
        public string organizationName
        { get; set; }

        /// <summary>
        /// Date the original Interaction occurred.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string contactDate
        { get; set; }

    }

}
