using DALNOVAN.Integration.Servicebus.Core;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Extensions;

namespace Obvetra.TALVATIX.Messages
{
    /// <summary>
    /// Asks for a survey's status to be updated, keyed by ObvetraUpdateStatusRequest.
    /// </summary>
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.ObvetraUpdateStatusRequest)]
    [DataContract]
    public class UpdateStatusRequest : MessageBaseExtensions
    {
        [DataMember]
        public string SurveyID { get; set; }
        /// <summary>
        /// Sent as free text, and no allowed values are checked here.
        /// </summary>
        [DataMember]
        public string Status { get; set; }
    }
}
