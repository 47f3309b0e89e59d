/*
 * Stores one failure of a handled attempt as a row in the Failure table. The request/response
 * handler builds one Failure for each FailureDetail that the handler returns or that a thrown
 * exception adds. It copies the attempt's TransactionId so the rows join the Transaction row, and
 * stores the FailureReason name as Reason.
 */
using System;
using System.Data.SqlClient;
using DALNOVAN.Integration.Servicebus.Core;

namespace DALNOVAN.Integration.Servicebus.Extensions
{
    /// <summary>
    /// The handler stores these members by name through ToString, so renaming a member changes the
    /// Reason text written to the database.
    /// </summary>
    public enum FailureReason
    {
        Unknown,
        DataValidation,
        OtherException,
        ConnectivityException,
        SecurityException,
        UnexpectedException,
        Timeout
    }

    public class Failure
    {
        /// <summary>
        /// Gets or sets the failure Id
        /// </summary>
        public string FailureId { get; set; }

        /// <summary>
        /// Gets or sets the transaction Id
        /// </summary>
        public string TransactionId { get; set; }

        /// <summary>
        /// Gets or sets the failure Reason 
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Gets or sets the the failure Details
        /// </summary>
        public string Detail { get; set; }

        /// <summary>
        /// Writes this failure as one row over its own connection. A null TransactionId, Reason or
        /// Detail is stored as an empty string. Any error is logged and not rethrown, so the
        /// handler's post-processing continues.
        /// </summary>
        internal void insertFailure(string connStr)
        {
            string queryStr = "INSERT INTO Failure (FailureId,TransactionId,Reason,Detail) VALUES (@FailureId,@TransactionId,@Reason,@Detail)";

            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand comm = new SqlCommand(queryStr, conn))
                    {
                        // A null FailureId is replaced with a new GUID string, so each row gets an
                        // id even when the caller sets none. The handler always supplies one
                        // itself.
                        comm.Parameters.AddWithValue("@FailureId", FailureId ?? Guid.NewGuid().ToString());
                        comm.Parameters.AddWithValue("@TransactionId", TransactionId??"");
                        comm.Parameters.AddWithValue("@Reason", Reason??"");
                        comm.Parameters.AddWithValue("@Detail", Detail??"");

                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException e)
            {
                Logger.Instance.Error(string.Format("SQL Exception in method MessageBaseExtensions.InsertFailure: {0}.",e.Message)); 
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("Unexpected Exception in method MessageBaseExtensions.InsertFailure: {0}.",ex.Message)); 
            }
        }
    }
}
