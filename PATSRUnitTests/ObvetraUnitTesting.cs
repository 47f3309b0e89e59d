/*
 * MSTest integration tests that post Obvetra messages to the bus gateway through
 * WebApiUtility.SendReceive and check the typed replies. testInit runs before every test and
 * rebuilds the static Uri and credentials from the GatewayUrl setting, and each test then reads
 * them. A test builds a request, often with a MessageLogging block, and sends it under a message
 * name given as a string. Most tests wrap the call in a try/catch that prints the exception and
 * turns it into Assert.Fail.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using DALNOVAN.Integration.Servicebus.Extensions;
using System.Xml;
using System.Xml.Serialization;

namespace PATSRUnitTests
{
    [TestClass]
    public class ObvetraUnitTesting
    {
        /// <summary>
        /// Read once per class load; a missing key leaves it null, and testInit then throws from
        /// new Uri.
        /// </summary>
        private static string onPremiseVIMTDACString = System.Configuration.ConfigurationManager.AppSettings["GatewayUrl"];

        private static DALNOVANRest.WebApi.WebServiceDetails _OnPremDACwsd = null;
        private static Uri _onPremDACUri = null;

        /// <summary>
        /// Runs before each test method. It rebuilds the shared static URI and credentials.
        /// </summary>
        [TestInitialize()]
        public void testInit()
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
        /// Test CreateInteraction
        /// </summary>
        [TestMethod]
        public void testCreateInteraction()
        {
            // Attached to the request below through request.MessageLogging, so it is serialized
            // into the same JSON message; its MessageName matches the name passed to SendReceive.
            DALNOVAN.Integration.Servicebus.Extensions.MessageLogging Log = new DALNOVAN.Integration.Servicebus.Extensions.MessageLogging
            {
                IgnoreState = false,
                MaxRetry = -1,
                MessageName = "CreateInteractionRequest",
                MessageType = "LOB",
                OrganizationName = "FTP",
                ParentMessageName = "UnitTest"
            };
            Obvetra.TALVATIX.Messages.CreateInteractionRequest request = new Obvetra.TALVATIX.Messages.CreateInteractionRequest
            {
                CallbackNumber = "555-555-1234",
                ContactFirstName = "John",
                ContactLastName = "Doe",
                DateOfBirth = "12/01/1970"
            };
            // ToString on the date uses the current culture and keeps a midnight time, so under
            // en-US the value looks like "11/11/2017 12:00:00 AM" rather than a bare date.
            request.DateOfContact = DateTime.Now.Date.ToString();
            request.ExperienceComments = "LOVE IT";
            request.ExperienceScore = "5";
            request.LastFour = "1234";
            request.OrganizationName = "FTP";
            request.SurveyID = "1234567";
            request.SurveyLink = "WWW.BING.COM";
            request.FeedbackType = "Compliment";
            request.AlertType = "Homelessness";
            request.StationID = "333";
            request.SurveyGroup = "Outpatient Survey";
            request.ContactEmail = "Test@test.com";
            request.MessageLogging = Log;

            // This code is to see what the XML document would look like to set up a direct POST call

            try
            {
                // XmlSerializer writes the request as XML, which is a separate form from the JSON
                // that SendReceive posts.
                XmlSerializer xSer = new XmlSerializer(typeof(Obvetra.TALVATIX.Messages.CreateInteractionRequest));
                string xml = "";

                // Create the serialized document in a string
                using (StringWriter sw = new StringWriter())
                {
                    using (XmlWriter writer = XmlWriter.Create(sw))
                    {
                        xSer.Serialize(writer, request);
                        xml = sw.ToString(); // Voila, your xml is ready for use in an HTTP POST.
                    }
                }
                // Sends under the name CreateInteractionRequest; SendReceive wraps the JSON of
                // request in a MessagePayload and returns the reply's Message deserialized as
                // CreateInteractionResponse.
                Obvetra.TALVATIX.Messages.CreateInteractionResponse response = DALNOVANRest.WebApi.WebApiUtility.SendReceive<Obvetra.TALVATIX.Messages.CreateInteractionResponse>(_onPremDACUri, "CreateInteractionRequest", request, null, _OnPremDACwsd);
                string exceptionMessage = response.ExceptionMessage;
                // The test passes only when the reply's ExceptionMessage is null or empty;
                // otherwise that text becomes the failure message.
                Assert.IsTrue(string.IsNullOrEmpty(exceptionMessage), exceptionMessage);
            }
            catch (Exception ex)
            {
                // Assertion failures thrown inside the try are caught here as well, so every
                // failure, remote or local, is printed with its stack trace and then raised again
                // through Assert.Fail with the same message.
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
                Assert.Fail(ex.Message);
            }
        }
        /// <summary>
        /// Test Medalla Send Failures to subscriber
        /// </summary>
        [TestMethod]
        public void testMedaliaFAILURES()
        {
            DALNOVAN.Integration.Servicebus.Extensions.MessageLogging Log = new DALNOVAN.Integration.Servicebus.Extensions.MessageLogging
            {
                IgnoreState = false,
                MaxRetry = -1,
                MessageName = "CreateInteractionRequest",
                MessageType = "LOB",
                OrganizationName = "FTP"
            };
            // Unlike testCreateInteraction, DateOfContact holds text that is not a date, SurveyID
            // is not numeric, and ContactLastName is not set.
            Obvetra.TALVATIX.Messages.CreateInteractionRequest request = new Obvetra.TALVATIX.Messages.CreateInteractionRequest
            {
                CallbackNumber = "555-555-1234",
                ContactFirstName = "John",
                DateOfBirth = "12/01/1970",
                DateOfContact = "THIS IS NOT A DATE",
                ExperienceComments = "LOVE IT",
                ExperienceScore = "5",
                LastFour = "1234",
                OrganizationName = "FTP",
                SurveyID = "asdf",
                SurveyLink = "WWW.BING.COM",
                FeedbackType = "Compliment",
                AlertType = "Homelessness",
                StationID = "333",
                SurveyGroup = "Outpatient Survey",
                ContactEmail = "Test@test.com",
                MessageLogging = Log
            };

            // SendReceive throws HttpRequestException carrying the reply body for a non-success
            // status, and VIMTTimeOutExeption when the post times out; both land in the catch
            // below.
            try
            {
                // ExceptionMessage is read but not asserted, so this test fails only if
                // SendReceive throws.
                Obvetra.TALVATIX.Messages.CreateInteractionResponse response = DALNOVANRest.WebApi.WebApiUtility.SendReceive<Obvetra.TALVATIX.Messages.CreateInteractionResponse>(_onPremDACUri, "CreateInteractionRequest", request, null, _OnPremDACwsd);
                string exceptionMessage = response.ExceptionMessage;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
                Assert.Fail(ex.Message);
            }
        }
        [TestMethod]
        public void TestS3Retrieve()
        {

            try
            {
                // The nested MessageLogging names RetrieveFromS3Request, the same string passed to
                // SendReceive below.
                Obvetra.TALVATIX.Messages.RetrieveFromS3Request request = new Obvetra.TALVATIX.Messages.RetrieveFromS3Request
                {
                    MessageId = Guid.NewGuid().ToString(),
                    OrganizationName = "ftp",
                    MessageLogging = new DALNOVAN.Integration.Servicebus.Extensions.MessageLogging
                    {
                        IgnoreState = false,
                        MaxRetry = -1,
                        MessageName = "RetrieveFromS3Request",
                        MessageType = "LOB",
                        OrganizationName = "FTP",
                        ParentMessageName = "UnitTest"
                    }
                };

                Obvetra.TALVATIX.Messages.RetrieveFromS3Response response = DALNOVANRest.WebApi.WebApiUtility.SendReceive<Obvetra.TALVATIX.Messages.RetrieveFromS3Response>(_onPremDACUri, "RetrieveFromS3Request", request, null, _OnPremDACwsd);
                // Checks only that the reply deserialized to an object; a reply whose Message is
                // JSON null deserializes to null and fails here.
                Assert.AreNotEqual(null, response);
            } catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
                Assert.Fail(ex.Message);
            }


        }
        [TestMethod]
        public void TestS3Put()
        {
            try
            {
            }
            catch (Exception)
            {
            }
        }
        [TestMethod]
        public void testResponseNoLogging()
        {
            try
            {
                Obvetra.TALVATIX.Messages.UpdateStatusRequest request = new Obvetra.TALVATIX.Messages.UpdateStatusRequest
                {
                    SurveyID = "1234567",
                    Status = "Closed"
                };

                // Sent with no MessageLogging. The message name "ObvetraUpdateStatusRequest"
                // differs from the request class name, so the two cannot be derived from each
                // other.
                Obvetra.TALVATIX.Messages.UpdateStatusResponse response = DALNOVANRest.WebApi.WebApiUtility.SendReceive<Obvetra.TALVATIX.Messages.UpdateStatusResponse>(_onPremDACUri, "ObvetraUpdateStatusRequest", request, null, _OnPremDACwsd);
                // A null reply fails this assertion, and the catch below reports it again with its
                // stack trace.
                Assert.AreNotEqual(null, response);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
                Assert.Fail(ex.Message);
            }
        }

    }
}
