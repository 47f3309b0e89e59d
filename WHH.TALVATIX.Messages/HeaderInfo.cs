/*
 * Holds three strings for an application ID, a CRM URL and an organization name, each marked as a
 * data member.
 */
using System.Runtime.Serialization;

namespace WHH.TALVATIX.Messages
{
    public class HeaderInfo
    {
        [DataMember]
        public string ApplicationID { get; set; }

        [DataMember]
        public string CRMURL { get; set; }

        [DataMember]
        public string OrganizationName { get; set; }

    }
}
