/*
 * Saves a handled message so it can be found again for retries. insertMessage writes the
 * serialized message and its naming fields to the Message table, and selectMessage loads them back
 * by MessageId. On first delivery, the request/response handler fills these properties from the
 * message's MessageLogging data and calls insertMessage. Both methods open their own connection
 * from the connection string they are given. Errors are logged and not rethrown, so callers cannot
 * tell from the method whether a write or read happened.
 */
using System;
using System.Data.SqlClient;
using DALNOVAN.Integration.Servicebus.Core;

namespace DALNOVAN.Integration.Servicebus.Extensions
{
    public class Message
    {
        /// <summary>
        /// Gets or sets the json string used for retries
        /// </summary>
        public string EncodedString { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the message
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        /// Gets or sets the name of the message
        /// </summary>
        public string MessageName { get; set; }

        /// <summary>
        /// Gets or sets the name of the organization
        /// </summary>
        public string OrganizationName { get; set; }

        /// <summary>
        /// Gets or sets the type of the message.
        /// The value is from MessageTypeEnum and should be in the ParentMessageName
        /// </summary>
        public string MessageType { get; set; }

        /// <summary>
        /// Gets or sets the name of the ParentMessage
        /// </summary>
        public string ParentMessageName { get; set; }

        /// <summary>
        /// Inserts one row. Every null property is stored as an empty string, so this method never
        /// writes NULL into these columns. Nothing is returned, so success or failure shows only in
        /// the log.
        /// </summary>
        internal void insertMessage(string connStr)
        {
            string queryStr = "INSERT INTO Message (MessageId,EncodedString,MessageName,OrganizationName,MessageType,ParentMessageName) VALUES (@MessageId,@MessageStr,@MessageName,@OrgName,@MessageType,@ParentMessageName)";

            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand comm = new SqlCommand(queryStr, conn))
                    {
                        comm.Parameters.AddWithValue("@MessageId", MessageId ?? "");
                        comm.Parameters.AddWithValue("@MessageStr", EncodedString ?? "");
                        comm.Parameters.AddWithValue("@MessageName", MessageName ?? "");
                        comm.Parameters.AddWithValue("@OrgName", OrganizationName ?? "");
                        comm.Parameters.AddWithValue("@MessageType", MessageType ?? "");
                        comm.Parameters.AddWithValue("@ParentMessageName", ParentMessageName ?? "");

                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException e)
            {
                Logger.Instance.Error(string.Format("SQL Exception in method MessageBaseExtensions.InsertMessage: {0}.",e.Message)); 
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("Unexpected Exception in method MessageBaseExtensions.InsertMessage: {0}.",ex.Message)); 
            }
            
        }

        /// <summary>
        /// Fills the other properties from the row whose MessageId matches. A null or empty
        /// MessageId is logged, and the method returns without opening a connection.
        /// </summary>
        internal void selectMessage(string connStr)
        {
            if(string.IsNullOrEmpty(MessageId))
            {
                Logger.Instance.Error("MessageId is null or empty. Unable to retrieve message.");
                return;
            }

            
            // SELECT * is read by column name through GetOrdinal, so column order does not matter.
            // However, all five named columns must exist, or GetOrdinal throws and the generic
            // catch below logs it.
            string queryStr = "SELECT * FROM Message WHERE MessageId=@MessageId;";
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand comm = new SqlCommand(queryStr, conn))
                    {
                        comm.Parameters.AddWithValue("@MessageId", MessageId??"");
                        conn.Open();
                            SqlDataReader reader = comm.ExecuteReader();
                            // When no row matches, the properties keep their earlier values. When
                            // several rows share the id, each is applied in turn and the last one
                            // read wins.
                            while (reader.Read())
                            {
                                int encodedStrOrdinal = reader.GetOrdinal("EncodedString");
                                int messageNameOrdinal = reader.GetOrdinal("MessageName");
                                int organizationNameOrdinal = reader.GetOrdinal("OrganizationName");
                                int messageTypeOrdinal = reader.GetOrdinal("MessageType");
                                int parentMessageNameOrdinal = reader.GetOrdinal("ParentMessageName");

                                // A NULL column is skipped and does not overwrite the property, so
                                // the property keeps whatever value it had before the call.
                                if (!reader.IsDBNull(encodedStrOrdinal))
                                {
                                    EncodedString = reader.GetString(encodedStrOrdinal);
                                }

                                if (!reader.IsDBNull(messageNameOrdinal))
                                {
                                    MessageName = reader.GetString(messageNameOrdinal);
                                }

                                if (!reader.IsDBNull(organizationNameOrdinal))
                                {
                                    OrganizationName = reader.GetString(organizationNameOrdinal);
                                }

                                if (!reader.IsDBNull(messageTypeOrdinal))
                                {
                                    MessageType = reader.GetString(messageTypeOrdinal);
                                }

                                if (!reader.IsDBNull(parentMessageNameOrdinal))
                                {
                                    ParentMessageName = reader.GetString(parentMessageNameOrdinal);
                                }

                            }
                        
                    }
                }
            }
            catch (SqlException e)
            {
                Logger.Instance.Error(string.Format("SQL Exception in method MessageBaseExtensions.SelectMessage: {0}.", e.Message));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(string.Format("Unexpected Exception in method MessageBaseExtensions.SelectMessage: {0}.", ex.Message));
            }
        }


    }
}
