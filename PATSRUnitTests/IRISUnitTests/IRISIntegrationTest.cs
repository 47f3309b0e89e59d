/*
 * Integration test that sends an IRIS create-interaction request through WebApiUtility.SendReceive
 * to the URL held under the GatewayUrl app setting. IRISInitialize runs before the test and
 * rebuilds the shared Uri and Basic-auth credentials from that setting, so the test relies on it
 * running first.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using DALNOVAN.Integration.Servicebus.Extensions;

namespace IRISUnitTests
{
    [TestClass]
    public class IRISIntegrationTest
    {
        /// <summary>
        /// Read once, when the class is first used; if the GatewayUrl key is absent this is null
        /// and new Uri throws in IRISInitialize, so the test never runs.
        /// </summary>
        private static string onPremiseVIMTDACString = System.Configuration.ConfigurationManager.AppSettings["GatewayUrl"];

        private static DALNOVANRest.WebApi.WebServiceDetails _OnPremDACwsd = null;
        private static Uri _onPremDACUri = null;

        [TestInitialize()]
        public void IRISInitialize()
        {
            _onPremDACUri = new Uri(onPremiseVIMTDACString);
            _OnPremDACwsd = new DALNOVANRest.WebApi.WebServiceDetails
            {
                TargetURL = onPremiseVIMTDACString
                                              , WSUserName = "VEFTNPCTestUser"
                                              , Password = "<password>"
            };
        }

        /// <summary>
        /// Create an IRIS interaction
        /// </summary>
        [TestMethod]
        public void TestIrisCreate()
        {
            // A fresh Guid on each run gives each request its own MessageId.
            Iris.TALVATIX.Messages.IrisCreateInteractionRequest Create = new Iris.TALVATIX.Messages.IrisCreateInteractionRequest
            {
                MessageId = Guid.NewGuid().ToString(),
                incidentNumber = "12345",
                contactDate = "11/11/2017",
                firstName = "Bob",
                institution = "699",
                issueText = "I had a problem!",
                lastName = "Hope",
                methodOfContact = "Phone",
                methodOfContactData="123-123-1234",
                organizationName="ftp",
                relationToVet = "Father",
                ssn = "123123123"
            };

            // SendReceive serializes Create to JSON with null properties left out and posts it
            // under the name IrisCreateInteractionRequest; with no Assert, the test fails only
            // when this call throws, for example on a non-success status or a timeout.
            Iris.TALVATIX.Messages.IrisCreateInteractionResponse response = DALNOVANRest.WebApi.WebApiUtility.SendReceive<Iris.TALVATIX.Messages.IrisCreateInteractionResponse>(_onPremDACUri, "IrisCreateInteractionRequest", Create, null, _OnPremDACwsd);
            string MessageID = response.MessageId;
        }
    }
}
