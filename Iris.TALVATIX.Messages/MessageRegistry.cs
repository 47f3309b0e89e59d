namespace Iris.TALVATIX.Messages
{
    /// <summary>
    /// MessageType Registry to associate to a message file.
    /// </summary>
    public static class MessageRegistry
    {
        /// <summary>
        /// Base Message that defines a creation of an Interaction Record.
        /// </summary>
        public const string IrisCreateInteractionRequest = "IrisCreateInteractionRequest";

        /// <summary>
        /// Response of the creation on an Interaction Record.
        /// </summary>
        public const string IrisCreateInteractionResponse = "IrisCreateInteractionResponse";

    }
}
