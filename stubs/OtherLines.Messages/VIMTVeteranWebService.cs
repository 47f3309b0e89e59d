// Stand-in for the header contract of the VIMT veteran web service line, which the tests name and
// this repository does not hold: only the members the tests use.
using System.Runtime.Serialization;

namespace VIMT.VeteranWebService.Messages
{
    [DataContract]
    public class HeaderInfo
    {
        [DataMember]
        public string ApplicationName { get; set; }

        [DataMember]
        public string ClientMachine { get; set; }

        [DataMember]
        public string LoginName { get; set; }

        [DataMember]
        public string StationNumber { get; set; }
    }
}
