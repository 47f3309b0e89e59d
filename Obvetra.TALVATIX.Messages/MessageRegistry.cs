/*
 * Holds the string keys used as MessageType export metadata, pairing each request key with a
 * response key.
 */
using System.ComponentModel.Composition;
using DALNOVAN.Integration.Servicebus.Core;

namespace Obvetra.TALVATIX.Messages
{
    public static class MessageRegistry
    {
        #region Obvetra-TALVATIX related messages
        /// <summary>
        /// These must stay const because attribute arguments need compile-time values. Changing a
        /// value changes the metadata of every class exported with it, so senders and receivers
        /// must agree on the new text.
        /// </summary>
        public const string CreateInteractionRequest = "CreateInteractionRequest";
        public const string CreateInteractionResponse = "CreateInteractionResponse";
        public const string ObvetraUpdateStatusRequest = "ObvetraUpdateStatusRequest";
        public const string ObvetraUpdateStatusResponse = "ObvetraUpdateStatusResponse";
        public const string ObvetraUpdateStatusStubRequest = "ObvetraUpdateStatusStubRequest";
        public const string ObvetraUpdateStatusStubResponse = "ObvetraUpdateStatusStubResponse";
        public const string RetrieveFromS3Request = "RetrieveFromS3Request";
        public const string RetrieveFromS3Response = "RetrieveFromS3Response";
        public const string PostToS3Request = "PostToS3Request";
        public const string PostToS3Response = "PostToS3Response";

        #endregion
    }
}
