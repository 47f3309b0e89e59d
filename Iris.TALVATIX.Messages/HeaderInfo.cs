using System.Runtime.Serialization;

namespace Iris.TALVATIX.Messages
{
    /// <summary>
    /// Message for passing along header information
    /// </summary>
    public class HeaderInfo
    {
        /// <summary>
        /// Application ID to used for the CRM connection.
        /// </summary>
        [DataMember]
        public string ApplicationID
        { get; set; }

        /// <summary>
        /// Custom CRM URL to use for connection to Data Studio
        /// </summary>
        [DataMember]
        public string CRMURL
        { get; set; }

        /// <summary>
        /// Organization that this service account will be accessing in Data Studio
        /// </summary>
        [DataMember]
        public string OrganizationName
        { get; set; }

    }
}
