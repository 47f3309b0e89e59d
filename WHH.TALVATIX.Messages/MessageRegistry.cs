namespace WHH.TALVATIX.Messages
{
    /// <summary>
    /// This is a registry of message types and is used in several ways in the system.
    /// It is used by a message type switch to identify messages being sent through for translation prior to being applied to an entity.
    /// It is also used to determine data mapping to conversion rules when sending them through for translation.
    /// 
    /// Finally, the values should exactly match the value of the MessageType ExportMetadata for each of the classes in this project.
    /// This is how the underlying service bus is able to associate them.
    /// </summary>
    public static class MessageRegistry
    {
        /// <summary>
        /// Each value must equal the MessageType metadata on its class. These are const, so their
        /// values are compiled into every assembly that uses them; after changing one, rebuild all
        /// of those assemblies, or senders and receivers will disagree.
        /// </summary>
        public const string WHHCreateInteractionRequest = "WHHCreateInteractionRequest";
        public const string WHHCreateInteractionResponse = "WHHCreateInteractionResponse";
        public const string WHHUpdateInteractionRequest = "WHHUpdateInteractionRequest";
        public const string WHHUpdateInteractionResponse = "WHHUpdateInteractionResponse";
        public const string WHHUpdateStatusRequest = "WHHUpdateStatusRequest";
        public const string WHHUpdateStatusResponse = "WHHUpdateStatusResponse";
        public const string WHHResolutionRequest = "WHHResolutionRequest";
        public const string WHHResolutionResponse = "WHHResolutionResponse";
    }
}
