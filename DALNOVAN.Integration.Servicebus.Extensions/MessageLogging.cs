using System.Linq;

namespace DALNOVAN.Integration.Servicebus.Extensions
{
    /// <summary>
    /// Logging options sent with a request. When this is null on the request, the handler writes
    /// nothing to the database.
    /// </summary>
    public class MessageLogging
    {
        /// <summary>
        /// Gets or Sets the Organization Name
        /// </summary>
        public string OrganizationName { get; set; }

        /// <summary>
        /// Gets or sets the messageId to attempt to re-process
        /// </summary>
        public string RetryMessageId { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of retries on the message.
        /// </summary>
        public int MaxRetry { get; set; }

        /// <summary>
        /// Gets or sets the assembly qualified name of the retry handler.
        /// </summary>
        public string RetryHandler { get; set; }

        /// <summary>
        /// Gets or sets the name of the message
        /// </summary>
        public string MessageName { get; set; }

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
        /// Gets or sets whether to ignore state
        /// </summary>
        public bool IgnoreState { get; set; }
    }


}
