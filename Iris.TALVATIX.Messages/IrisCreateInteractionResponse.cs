using System;
using System.Runtime.Serialization;
using System.ComponentModel.Composition;

using DALNOVAN.Integration.Servicebus.Core;

namespace Iris.TALVATIX.Messages
{
    /// <summary>
    /// Response to handle information regarding a InteractionID creation.
    /// </summary>
    [DataContract]
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.IrisCreateInteractionResponse)]
    public class IrisCreateInteractionResponse : MessageBase
    {
        /// <summary>
        /// Guid of the entity ID that was created in Data Studio by the Integration Service.
        /// </summary>
        [DataMember]
        public string InteractionID
        { get; set; }

        /// <summary>
        /// Flag to indicate whether an exception occurred during the process and further information in the response.
        /// </summary>
        [DataMember]
        public bool ExceptionOccurred 
        { get; set; }

        /// <summary>
        /// Exception message to show the specific error.
        /// </summary>
        [DataMember]
        public string ExceptionMessage 
        { get; set; }
    }



}
