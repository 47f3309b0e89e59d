// Stand-in for the message contracts of the WHH BGS gateway line, which the tests name and this
// repository does not hold: only the members the tests use, exported to MEF like the project's own.
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Core;

namespace WHHBGSGateway.Messages
{
    public static class MessageRegistry
    {
        public const string WHH_SLGatewayRequest = "WHH_SLGatewayRequest";
        public const string WHH_SLGatewayResponse = "WHH_SLGatewayResponse";
    }

    [DataContract]
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.WHH_SLGatewayRequest)]
    public class WHH_SLGatewayRequest : MessageBase
    {
        [DataMember]
        public string OrganizationName { get; set; }

        [DataMember]
        public VIMT.VeteranWebService.Messages.HeaderInfo LegacyServiceHeaderInfo { get; set; }

        [DataMember]
        public string SSN { get; set; }
    }

    [DataContract]
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.WHH_SLGatewayResponse)]
    public class WHH_SLGatewayRespone : MessageBase
    {
    }
}
