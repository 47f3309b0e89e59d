namespace DALNOVAN.Integration.Servicebus.Extensions
{
    /// <summary>
    /// One failure reported by a handler; each one becomes its own Failure row under the current
    /// transaction.
    /// </summary>
    public class FailureDetail
    {
        /// <summary>
        /// Gets or sets the reason of failure
        /// </summary>
        public FailureReason Reason { get; set; }

        /// <summary>
        /// Gets or Sets the details of failure
        /// </summary>
        public string Details { get; set; }
    }
}
