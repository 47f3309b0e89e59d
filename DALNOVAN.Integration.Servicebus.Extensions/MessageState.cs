/*
 * Tracks the retry status of one message in the MessageState table as a retry count and a state
 * string. On first delivery, the request/response handler inserts a row with RetryCount 0 and
 * State "Active". When a retry names a RetryMessageId, it reads the row back with
 * selectMessageState. After handling, it raises RetryCount on failure, sets "Success" or
 * "Aborted", and writes the row with updateMessageState unless IgnoreState is set. Each method
 * opens its own connection and logs errors instead of throwing them.
 */
using System;
using System.Data.SqlClient;
using DALNOVAN.Integration.Servicebus.Core;

namespace DALNOVAN.Integration.Servicebus.Extensions
{
    public class MessageState
    {
        /// <summary>
        /// Gets or sets the Message Id
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        /// Gets or sets the retry count
        /// </summary>
        public int RetryCount { get; set; }

        /// <summary>
        /// Gets or sets the state
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Overwrites RetryCount and State for the row keyed by MessageId. When no row matches,
        /// ExecuteNonQuery changes nothing and no error is raised or logged.
        /// </summary>
        internal void updateMessageState(string connStr)
        {
            string queryStr = "UPDATE MessageState SET RetryCount=@RetryCount, State=@State WHERE MessageId=@MessageId";

            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand comm = new SqlCommand(queryStr, conn))
                    {
                        comm.Parameters.AddWithValue("@MessageId", MessageId??"");
                        // RetryCount is a non-nullable int, so unlike the strings it needs no
                        // fallback value.
                        comm.Parameters.AddWithValue("@RetryCount", RetryCount);
                        comm.Parameters.AddWithValue("@State", State??"");
                    
                            conn.Open();
                            comm.ExecuteNonQuery();
                        
                    }
                }
            }
            catch (SqlException e)
            {
                Logger.Instance.Error(string.Format("SQL Exception in method MessageBaseExtensions.UpdateMessageState: {0}.", e.Message));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("Unexpected Exception in method MessageBaseExtensions.UpdateMessageState: {0}.", ex.Message));
            }

        }

        /// <summary>
        /// Loads RetryCount and State from the row with this MessageId. When no row matches, both
        /// keep their current values.
        /// </summary>
        internal void selectMessageState(string connStr)
        {
            string queryStr = "SELECT * FROM MessageState WHERE MessageId=@MessageId;";
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand comm = new SqlCommand(queryStr, conn))
                    {
                        comm.Parameters.AddWithValue("@MessageId", MessageId??"");
                        conn.Open();

                        SqlDataReader reader = comm.ExecuteReader();
                        while (reader.Read())
                        {
                            int retryCountOrdinal = reader.GetOrdinal("RetryCount");
                            int stateOrdinal = reader.GetOrdinal("State");

                            if (!reader.IsDBNull(retryCountOrdinal))
                            {
                                // The handler's abort rule uses the loaded count. For example,
                                // with MaxRetry 3, a failing attempt that loads RetryCount 3 sets
                                // State to "Aborted" and then stores RetryCount 4. GetSqlInt32
                                // requires an int column, and any other type throws into the
                                // generic catch.
                                RetryCount = reader.GetSqlInt32(retryCountOrdinal).Value;
                            }

                            if (!reader.IsDBNull(stateOrdinal))
                            {
                                State = reader.GetString(stateOrdinal);
                            }

                        }
                    }
                }
            }
            catch (SqlException e)
            {
                Logger.Instance.Error(string.Format("SQL Exception in method MessageBaseExtensions.SelectMessageState: {0}.",e.Message)); 
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("Unexpected Exception in method MessageBaseExtensions.SelectMessageState: {0}.",ex.Message)); 
            }
        }

        /// <summary>
        /// Creates the state row. For a new message, the handler calls this with RetryCount 0 and
        /// State "Active" before any select or update for that id.
        /// </summary>
        internal void insertMessageState(string connStr)
        {
            string queryStr = "INSERT INTO MessageState (MessageId,RetryCount,State) VALUES (@MessageId,@RetryCount,@State)";

            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand comm = new SqlCommand(queryStr, conn))
                    {
                        comm.Parameters.AddWithValue("@MessageId", MessageId??"");
                        comm.Parameters.AddWithValue("@RetryCount", RetryCount);
                        comm.Parameters.AddWithValue("@State", State??"");

                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException e)
            {
                Logger.Instance.Error(string.Format("SQL Exception in method MessageBaseExtensions.InsertMessageState: {0}.",e.Message)); 
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("Unexpected Exception in method MessageBaseExtensions.InsertMessageState: {0}.",ex.Message)); 
            }
        }
    }
}
