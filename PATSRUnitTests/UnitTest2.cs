/*
 * Two tests send request messages to the gateway whose address comes from the GatewayUrl app
 * setting, through WebApiUtility.SendReceive. Each test passes only when the call does not throw
 * and the response's ExceptionMessage is null or empty. testInit rebuilds the shared static Uri
 * and WebServiceDetails before each test, and both tests read them. The create test fills every
 * field of a new-interaction request, using a fresh Guid and a random case number. The update test
 * sends a status change for a fixed case id, with a MessageLogging block attached.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using DALNOVANRest.WebApi;
using WHH.TALVATIX.Messages;
using DALNOVAN.Integration.Servicebus.Extensions;


namespace PATSRUnitTests
{
    [TestClass]
    public class UnitTest2
    {
        /// <summary>
        /// Read once, when the class is first used; if the key is missing this is null, and new
        /// Uri(null) in testInit throws ArgumentNullException before any test body runs.
        /// </summary>
        private static string onPremiseVIMTDACString = System.Configuration.ConfigurationManager.AppSettings["GatewayUrl"];
        /// <summary>
        /// Stays null until testInit assigns it, so these statics are only valid inside a test
        /// method.
        /// </summary>
        private static WebServiceDetails _OnPremDACwsd = null;
        private static Uri _onPremDACUri = null;


        [TestInitialize()]
        public void testInit()
        {
           
            // Runs before every test method, so the static URI and credentials are rebuilt each
            // time rather than shared from a class-level setup.
            _onPremDACUri = new Uri(onPremiseVIMTDACString);
            _OnPremDACwsd = new WebServiceDetails { TargetURL = onPremiseVIMTDACString, WSUserName = "TALVATIXTestUser", Password = "<PASSWORD>" };
           
            
        }



        [TestMethod]
        public void testWHHCreate()
        {
            // Used only to pick the case number, so each run sends a different one.
            Random r = new Random();

            // CaseId is a new Guid every run. r.Next(1000000, 9999999) excludes its upper bound,
            // giving a seven-digit number from 1000000 to 9999998. The date fields are today's
            // midnight shifted by minus or plus three days and formatted with the current culture.
            // The plus-three SLA end matches Days_Until_SLA_Overdue__c = 3.
            WHHCreateInteractionRequest request = new WHHCreateInteractionRequest
            {
                OrganizationName = "FTP",
                CaseId = Guid.NewGuid().ToString(),
                CaseNumber = r.Next(1000000,9999999),
                CreatedDate = DateTime.Now.Date.AddDays(-3).ToString(),
                VIEWS_Facility__c="629",
                SENSITIVE_WHVAHotline_Subject__c="This is the subject",
                WHVAHotline_Comments__c="These are the comments",
                OCR_Notes="This is the OCR Notes",
                WHVAHotline_SLA_Start_Date_Tim=DateTime.Now.Date.AddDays(-3).ToString(),
                WHVAHotline_SLA_Business_Days__c=6,
                VIEWS_SLA_End_Date_DateTime__c=DateTime.Now.Date.AddDays(3).ToString(),
                Days_Until_SLA_Overdue__c=3,
                VIEWS_Tier_1_Complaint_Category__c="The complaint category",
                VIEWS_Complaint_Category_Description__c="The complaint category description",
                Short_Description__c="Other complaint type",
                Owner="The owner",
                LastModifiedBy="Last Modified By",
                Status="Status",
                WHVAHotline_Priority_One_High__c="Priority One String",
                PriorityOne_Indicator=true,
                WH_VA_Hotline_Reason_Priority__c = "",
                Secondary_Phone__c="(123) 234-3456",
                WHHotline_Other_Location__c="Some other facility",
                Views_Administration__c="Board",
                Secondary_Email__c="test@test.com",
                RecordType="non-complaint",
                VIEWS_Other_Relationship_Informtation__c="Someone other than the veteran?",
                VIEWS_Relationship_to_Veteran_="Other",
                Anonymous__c = false,
                FirstName = "John",
                LastName = "Doe",
                Email = "test@test.test",
                Phone = "123-123-1234",
                Birthdate  = "01/15/1977",
                FirstName_Proxy = "Jane",
                LastName_Proxy = "Doe",
                Phone_Proxy = "321-321-3214",
                Email_Proxy = "thing@stuff.net",
                SecondaryPhone_Proxy = "345-345-3456",
                PreferredEmail_Proxy = "stuff@thing.net",
                Internal_OCR_DueDate = "06/06/2018",
                VISN="",
                ICN="1012901147V954482",
            };

            // Any exception from building the call, sending it or reading the response lands in
            // the catch below.
            try
            {



                // The second argument names the message for the gateway and must match the request
                // type being sent.
                WHHCreateInteractionResponse _response = WebApiUtility.SendReceive<WHHCreateInteractionResponse>(_onPremDACUri, "WHHCreateInteractionRequest", request, null, _OnPremDACwsd);
                // A response carrying an error fails the test as well.
                string _error = _response.ExceptionMessage;
                // If SendReceive returns null, reading ExceptionMessage throws
                // NullReferenceException, which the catch turns into a failure.
                Assert.IsTrue(string.IsNullOrEmpty(_error), _error);
            }
            catch (Exception ex)
            {
                // Message and stack trace go to the console so the test output keeps the full
                // failure detail.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                // Assert.Fail ends the test as failed when SendReceive throws or the response
                // carries an error.
                Assert.Fail(ex.Message);
            }

        }

        [TestMethod]
        public void testWHHUpdate()
        {
            Random r = new Random();

            // Attached to the update request below as its MessageLogging; the create request
            // carries none.
            MessageLogging logging = new MessageLogging
            {
                IgnoreState = false,
                MaxRetry = -1,
                MessageName = "CreateInteractionRequest",
                MessageType = "LOB",
                OrganizationName = "FTP"
            };


            // CaseId, ModifiedOn and SurveyID are fixed strings, so every run targets the same
            // case. Only MessageId changes per run, through a new Guid.
            WHHUpdateStatusRequest request = new WHHUpdateStatusRequest
            {
                OrganizationName = "FTP",
                MessageLogging = logging,

                CaseId = "C-629.201812345",
                DispositionNotes = "Some Notes",
                MessageId = Guid.NewGuid().ToString(),
                ModifiedBy = "Me",
                ModifiedOn = "2018-05-22T13:42:00.000Z",
                SurveyID = "500r0000003XZn6AAG",
                Status = "Resolved"



            };

            try
            {



                // The message name passed here matches the request type, as in the create test.
                WHHUpdateStatusResponse _response = WebApiUtility.SendReceive<WHHUpdateStatusResponse>(_onPremDACUri, "WHHUpdateStatusRequest", request, null, _OnPremDACwsd);
                string _error = _response.ExceptionMessage;
                // A failed assertion throws an exception that the catch below also receives, so
                // the test still fails with the same message.
                Assert.IsTrue(string.IsNullOrEmpty(_error), _error);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                Assert.Fail(ex.Message);
            }

        }
    }
}
