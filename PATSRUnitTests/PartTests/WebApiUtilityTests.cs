/*
 * Checks that the gateway refuses a message type it does not know and that SendReceive passes the
 * refusal up as an HttpRequestException whose message repeats the type name.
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
    public class WebApiUtilityTests
    {
        [TestMethod]
        public void UnknownMessageTypeIsThrown()
        {
            string gateway = ConfigurationManager.AppSettings["GatewayUrl"];

            // The body is an empty request, so the outcome does not depend on its fields.
            var refusal = Assert.ThrowsException<HttpRequestException>(() => WebApiUtility.SendReceive<IrisCreateInteractionResponse>(
                new Uri(gateway), "NoSuchRequest", new IrisCreateInteractionRequest(), null, new WebServiceDetails { TargetURL = gateway }));

            StringAssert.Contains(refusal.Message, "NoSuchRequest");
        }
    }
}
