/*
 * Drives RequestResponseHandlerExtensions.HandleRequestResponse with local handlers, and once
 * through the HTTP gateway, then reads what it stored straight from SQL tables. Message holds the
 * serialized request, and MessageState holds State and RetryCount per MessageId. dbo.[Transaction]
 * holds a Result per call, and Failure holds one Reason per failure of a transaction. Each Request
 * gets a fresh MessageId, so rows of one test never meet another's. SqlErrorsAreOnlyLogged swaps a
 * private static connection string and restores it in finally, because every later test needs the
 * real one.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using DALNOVAN.Integration.Servicebus.Core;
using DALNOVAN.Integration.Servicebus.Extensions;
using DALNOVAN.Integration.Servicebus.Extensions.Configuration;
using DALNOVANRest.WebApi;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Obvetra.TALVATIX.Messages;

namespace PartTests
{
    /// <summary>
    /// Message logging of RequestResponseHandlerExtensions, read back from the SQL Server stand-in
    /// (stubs/SqlServer, which must be running).
    /// </summary>
    [TestClass]
    public class ServicebusExtensionsTests
    {
        /// <summary>
        /// A line handler whose reply carries one FailureDetail per reason given; it notes the
        /// message's stored state while it runs.
        /// </summary>
        private class FailingHandler : RequestResponseHandlerExtensions
        {
            /// <summary>
            /// One FailureDetail is returned per reason; with no reasons the reply carries an empty
            /// failure list.
            /// </summary>
            private readonly FailureReason[] _reasons;
            /// <summary>
            /// Read inside LoggedRequestResponse, so it shows the state row as
            /// HandleRequestResponse left it before calling the line; null when there is no such
            /// row.
            /// </summary>
            public string StateWhileHandling;

            public FailingHandler(params FailureReason[] reasons)
            {
                _reasons = reasons;
            }

            public override IMessageBase LoggedRequestResponse(object message)
            {
                // The message must be a MessageBase, or this cast throws.
                StateWhileHandling = Rows("MessageState", "MessageId", ((MessageBase)message).MessageId).Select(r => (string)r["State"]).FirstOrDefault();
                return new CreateInteractionResponse { FailureDetails = _reasons.Select(r => new FailureDetail { Reason = r, Details = "detail of " + r }).ToList() };
            }
        }

        private class ThrowingHandler : RequestResponseHandlerExtensions
        {
            /// <summary>
            /// Always throws, to exercise the path where the line itself fails.
            /// </summary>
            public override IMessageBase LoggedRequestResponse(object message) => throw new TimeoutException("the line did not answer");
        }

        /// <summary>
        /// retryMessageId ties the new request to an earlier message's stored state; a MaxRetry of
        /// -1 is never aborted, as MaxRetryMinusOneNeverAborts checks.
        /// </summary>
        private static CreateInteractionRequest Request(int maxRetry, string retryMessageId = null, bool ignoreState = false)
        {
            return new CreateInteractionRequest
            {
                MessageId = Guid.NewGuid().ToString(),
                OrganizationName = "FTP",
                ContactLastName = "Doe",
                MessageLogging = new MessageLogging { MaxRetry = maxRetry, RetryMessageId = retryMessageId, IgnoreState = ignoreState, MessageName = "CreateInteractionRequest", MessageType = "LOB", OrganizationName = "FTP", ParentMessageName = "UnitTest" }
            };
        }

        /// <summary>
        /// Table and column are written into the SQL text and only the value is a parameter, so
        /// callers pass fixed, valid names; Transaction needs its brackets.
        /// </summary>
        private static List<Dictionary<string, object>> Rows(string table, string column, string value)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var conn = new SqlConnection(ExtensionsSecurityConfiguration.Current.connStr))
            using (var comm = new SqlCommand(string.Format("SELECT * FROM {0} WHERE {1}=@value", table, column), conn))
            {
                comm.Parameters.AddWithValue("@value", value);
                conn.Open();
                using (SqlDataReader reader = comm.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each row becomes a column-name-to-value map; two columns with the same
                        // name would make ToDictionary throw.
                        rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue));
                    }
                }
            }
            return rows;
        }

        private static Dictionary<string, object> State(CreateInteractionRequest request)
        {
            // Single throws when the message has no state row or more than one, so
            // IgnoreStateWritesNoMessageState counts with Rows instead.
            return Rows("MessageState", "MessageId", request.MessageId).Single();
        }

        [TestMethod]
        public void MessageSentThroughGatewayIsLogged()
        {
            string gateway = ConfigurationManager.AppSettings["GatewayUrl"];
            CreateInteractionRequest request = Request(-1);

            // The message type goes in the call as a name; the gateway must know
            // "CreateInteractionRequest".
            var reply = WebApiUtility.SendReceive<CreateInteractionResponse>(new Uri(gateway), "CreateInteractionRequest", request, null, new WebServiceDetails { TargetURL = gateway });

            Assert.AreEqual(request.MessageId, reply.MessageId);
            // The stored EncodedString must equal the request serialized by SerializeToString.
            Assert.AreEqual(request.SerializeToString(), Rows("Message", "MessageId", request.MessageId).Single()["EncodedString"]);
            Assert.AreEqual("Success", State(request)["State"]);
            var transaction = Rows("dbo.[Transaction]", "MessageId", request.MessageId).Single();
            Assert.AreEqual("Success", transaction["Result"]);
            // StartTime must not sort after EndTime as ordinal text, and StartTime must be 23
            // characters long; the ordinal comparison follows time order only while both keep one
            // fixed-width format.
            Assert.IsTrue(string.CompareOrdinal((string)transaction["StartTime"], (string)transaction["EndTime"]) <= 0 && ((string)transaction["StartTime"]).Length == 23);
        }

        [TestMethod]
        public void FailuresAreStoredAndCountedAcrossRetriesUntilAborted()
        {
            CreateInteractionRequest first = Request(1);
            var handler = new FailingHandler(FailureReason.Timeout, FailureReason.DataValidation);
            // The handler answers two failures while MaxRetry is 1.
            handler.HandleRequestResponse(first);

            // The state is already Active while the line is handled.
            Assert.AreEqual("Active", handler.StateWhileHandling);
            var transaction = Rows("dbo.[Transaction]", "MessageId", first.MessageId).Single();
            Assert.AreEqual("Failure", transaction["Result"]);
            // AreEquivalent ignores order, so the two Failure rows may be stored in any order.
            CollectionAssert.AreEquivalent(new[] { "Timeout", "DataValidation" }, Rows("Failure", "TransactionId", (string)transaction["TransactionId"]).Select(r => r["Reason"]).ToList());
            // One failed call counts one retry, which has not yet gone past MaxRetry 1, so the
            // message stays Active.
            Assert.AreEqual(1, State(first)["RetryCount"]);
            Assert.AreEqual("Active", State(first)["State"]);

            // The retry starts from the stored count 1, which has reached MaxRetry 1.
            new FailingHandler(FailureReason.Timeout).HandleRequestResponse(Request(1, first.MessageId));

            // The retry's failure is counted on the first message's state row, which moves to
            // Aborted.
            Assert.AreEqual(2, State(first)["RetryCount"]);
            Assert.AreEqual("Aborted", State(first)["State"]);
        }

        [TestMethod]
        public void HandlerErrorIsStoredAsFailureAndThrownAgain()
        {
            CreateInteractionRequest request = Request(-1);

            // The handler's exception reaches the caller unchanged, after being stored.
            Assert.AreEqual("the line did not answer", Assert.ThrowsException<TimeoutException>(() => new ThrowingHandler().HandleRequestResponse(request)).Message);

            var transaction = Rows("dbo.[Transaction]", "MessageId", request.MessageId).Single();
            Assert.AreEqual("Failure", transaction["Result"]);
            // A thrown exception is stored as a single Failure with reason UnexpectedException,
            // and it counts as one retry like an answered failure.
            Assert.AreEqual("UnexpectedException", Rows("Failure", "TransactionId", (string)transaction["TransactionId"]).Single()["Reason"]);
            Assert.AreEqual(1, State(request)["RetryCount"]);
        }

        [TestMethod]
        public void MaxRetryMinusOneNeverAborts()
        {
            CreateInteractionRequest request = Request(-1);

            // One failure with MaxRetry -1 counts a retry but leaves the state Active.
            new FailingHandler(FailureReason.Unknown).HandleRequestResponse(request);

            Assert.AreEqual(1, State(request)["RetryCount"]);
            Assert.AreEqual("Active", State(request)["State"]);
        }

        [TestMethod]
        public void IgnoreStateWritesNoMessageState()
        {
            // With IgnoreState the request is still stored in Message, but no MessageState row is
            // written.
            CreateInteractionRequest request = Request(-1, ignoreState: true);

            new FailingHandler().HandleRequestResponse(request);

            Assert.AreEqual(1, Rows("Message", "MessageId", request.MessageId).Count);
            Assert.AreEqual(0, Rows("MessageState", "MessageId", request.MessageId).Count);
        }

        [TestMethod]
        public void SqlErrorsAreOnlyLogged()
        {
            // Reads the private static field by reflection; if it is renamed, GetField returns
            // null and the test fails with a NullReferenceException.
            FieldInfo connStr = typeof(RequestResponseHandlerExtensions).GetField("_connstr", BindingFlags.NonPublic | BindingFlags.Static);
            // The field is static, so it is process-wide; kept is put back in finally, or every
            // later test would use the broken connection.
            object kept = connStr.GetValue(null);
            // The log read before the test lets the check below look only at the lines this test
            // adds.
            string logBefore = File.Exists(Logger.LogFilePath) ? File.ReadAllText(Logger.LogFilePath) : "";
            connStr.SetValue(null, "Data Source=127.0.0.1,1;Connect Timeout=2;Encrypt=False");
            try
            {
                var handler = new FailingHandler(FailureReason.Timeout);

                // Although every SQL write fails, the handler still returns the line's reply.
                Assert.IsInstanceOfType(handler.HandleRequestResponse(Request(1)), typeof(CreateInteractionResponse));
            }
            finally
            {
                connStr.SetValue(null, kept);
            }
            // Substring(logBefore.Length) assumes the log was only appended to during the test.
            StringAssert.Contains(File.ReadAllText(Logger.LogFilePath).Substring(logBefore.Length), "SQL Exception in method MessageBaseExtensions.InsertMessage");
        }
    }
}
