/*
 * Plain holder for an application ID, a CRM URL and an organization name, with no MEF export.
 */
using System.Runtime.Serialization;

namespace Obvetra.TALVATIX.Messages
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
