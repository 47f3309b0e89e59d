/*
 * Sends an interaction request through the gateway named by the GatewayUrl app setting and checks
 * that one missing issueText is refused, the refusal reaching the caller as an
 * HttpRequestException whose message names the field.
 */
using System;
using System.Configuration;
using System.Net.Http;
using DALNOVANRest.WebApi;
using Iris.TALVATIX.Messages;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace PartTests
{
    [TestClass]
    public class IrisTALVATIXMessagesTests
    {
        [TestMethod]
        public void CreateInteractionWithoutIssueTextIsRefused()
        {
            string gateway = ConfigurationManager.AppSettings["GatewayUrl"];
            // Every other field is filled, so the refusal can only be about issueText.
            var request = new IrisCreateInteractionRequest
            {
                MessageId = Guid.NewGuid().ToString(),
                incidentNumber = "12345",
                contactDate = "11/11/2017",
                institution = "699",
                methodOfContact = "Phone",
                methodOfContactData = "123-123-1234"
            };

            var refusal = Assert.ThrowsException<HttpRequestException>(() => WebApiUtility.SendReceive<IrisCreateInteractionResponse>(
                new Uri(gateway), MessageRegistry.IrisCreateInteractionRequest, request, null, new WebServiceDetails { TargetURL = gateway }));

            StringAssert.Contains(refusal.Message, "issueText");
        }
    }
}
