/*
 * Integration test that asks the bus gateway, through WebApiUtility.SendReceive, to look up a
 * person by SSN. testInit rebuilds the static Uri and credentials from the GatewayUrl setting
 * before each test. The _headerInfo property supplies the legacy service header attached to the
 * request.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace PATSRUnitTests
{
    /// <summary>
    /// Summary description for UnitTest1
    /// </summary>
    [TestClass]
    public class UnitTest1
    {
        private static Guid _crmeUserId = Guid.Parse("45E1672C-54B4-E411-ACD8-00155D5575E0");
        private static string _crmeOrg = "VRMUDOCONFIG";

        /// <summary>
        /// Read once when the class loads; a missing key makes new Uri throw in testInit.
        /// </summary>
        private static string onPremiseVIMTDACString = System.Configuration.ConfigurationManager.AppSettings["GatewayUrl"];

        private static DALNOVANRest.WebApi.WebServiceDetails _OnPremDACwsd = null;
        private static Uri _onPremDACUri = null;

        [TestInitialize()]
        public void testInit()
        {
            _onPremDACUri = new Uri(onPremiseVIMTDACString);
            _OnPremDACwsd = new DALNOVANRest.WebApi.WebServiceDetails
            {
                TargetURL = onPremiseVIMTDACString
                ,
                WSUserName = "VEFTNPCTestUser"
                ,
                Password = "<password>"
            };
        }

        [TestMethod]
        public void findPersonBySSN()
        {
            WHHBGSGateway.Messages.WHH_SLGatewayRequest request =
                new WHHBGSGateway.Messages.WHH_SLGatewayRequest
                {
                    OrganizationName = "UDODEV"
                    ,
                    LegacyServiceHeaderInfo = _headerInfo
                    ,
                    SSN = "666551414"
                };

                // Posted under WHH_SLGatewayRequest with null log settings, and the reply's
                // Message is read as WHH_SLGatewayRespone; the test fails only if this call
                // throws.
                var response = DALNOVANRest.WebApi.WebApiUtility.SendReceive<WHHBGSGateway.Messages.WHH_SLGatewayRespone>
                    (_onPremDACUri, "WHH_SLGatewayRequest", request, null, _OnPremDACwsd);

                string messageId = response.MessageId;
        }

        /// <summary>
        /// Builds a new HeaderInfo on each get, so changes made to one returned instance do not
        /// reach later requests.
        /// </summary>
        public VIMT.VeteranWebService.Messages.HeaderInfo _headerInfo
        {
            get
            {
                return new VIMT.VeteranWebService.Messages.HeaderInfo
                {
                    ApplicationName = "CRMUD",
                    ClientMachine = "10.24.20.103",
                    LoginName = "281TUSER06",
                    StationNumber = "328"
                };
            }
        }
    }
}
