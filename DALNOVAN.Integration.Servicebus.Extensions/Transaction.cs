/*
 * Records each handling attempt as a row in the dbo.[Transaction] table, bracketed by a start and
 * an end. Before running the handler, the request/response handler sets a new GUID TransactionId,
 * the MessageId and StartTime, then calls insertTransaction. Afterwards it sets EndTime and Result
 * ("Success" or "Failure") and calls updateTransaction, which finds the row by TransactionId.
 * Failure rows carry the same TransactionId. Times are local-time strings in the format yyyy-MM-dd
 * HH:mm:ss.fff.
 */
using System;
using System.Data.SqlClient;
using DALNOVAN.Integration.Servicebus.Core;

namespace DALNOVAN.Integration.Servicebus.Extensions
{
    public class Transaction
    {
        /// <summary>
        /// Gets or sets the Message Id this transaction is on
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        /// Gets or sets the transaction Id
        /// </summary>
        public string TransactionId { get; set; }

        /// <summary>
        /// Gets or sets the start Time of this transaction
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end Time of this transaction
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// Gets or sets the result of this transaction
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Writes only the starting columns. EndTime and Result are left out of the INSERT until
        /// updateTransaction fills them in.
        /// </summary>
        internal void insertTransaction(string connStr)
        {
            // The table name is bracketed because TRANSACTION is a reserved word in T-SQL.
            string queryStr = "INSERT INTO dbo.[Transaction] (MessageId,TransactionId,StartTime) VALUES (@MessageId,@TransactionId,@StartTime)";

            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand comm = new SqlCommand(queryStr, conn))
                    {
                        comm.Parameters.AddWithValue("@MessageId", MessageId??"");
                        comm.Parameters.AddWithValue("@TransactionId", TransactionId??"");
                        comm.Parameters.AddWithValue("@StartTime", StartTime??"");


                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException e)
            {
                Logger.Instance.Error(string.Format("SQL Exception in method MessageBaseExtensions.InsertTransaction: {0}.",e.Message)); 
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("Unexpected Exception in method MessageBaseExtensions.InsertTransaction: {0}.",ex.Message)); 
            }
        }

        /// <summary>
        /// Matches on TransactionId only. If insertTransaction failed and only logged the error, no
        /// row matches, and this update changes nothing without raising an error.
        /// </summary>
        internal void updateTransaction(string connStr)
        {
            string queryStr = "UPDATE dbo.[Transaction] SET EndTime=@EndTime, Result=@Result WHERE TransactionId=@TransactionId";

            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand comm = new SqlCommand(queryStr, conn))
                    {
                        // A null TransactionId becomes an empty string, which matches only a row
                        // inserted with that same empty id.
                        comm.Parameters.AddWithValue("@TransactionId", TransactionId??"");
                        comm.Parameters.AddWithValue("@MessageId", MessageId??"");
                        comm.Parameters.AddWithValue("@EndTime", EndTime??"");
                        comm.Parameters.AddWithValue("@Result", Result??"");

                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException e)
            {
                Logger.Instance.Error(string.Format("SQL Exception in method MessageBaseExtensions.UpdateTransaction: {0}.",e.Message)); 
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("Unexpected Exception in method MessageBaseExtensions.UpdateTransaction: {0}.",ex.Message)); 
            }
        }
    }
}
