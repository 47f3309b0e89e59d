/*
 * Reply to a status update, echoing a survey identifier alongside the exception flag and message.
 */
using System;
using DALNOVAN.Integration.Servicebus.Core;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Extensions;

namespace Obvetra.TALVATIX.Messages
{
    /// <summary>
    /// Reply to UpdateStatusRequest, exported under the ObvetraUpdateStatusResponse key.
    /// </summary>
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.ObvetraUpdateStatusResponse)]
    [DataContract]
    public class UpdateStatusResponse : MessageBaseExtensions
    {
        /// <summary>
        /// This is named SurveyId, not SurveyID as in the request, and DataMember defaults to the
        /// property name, so the two serialize under differently cased member names.
        /// </summary>
        [DataMember]
        public string SurveyId { get; set; }

        [DataMember]
        public Boolean ExceptionOccurred { get; set; }
        [DataMember]
        public String ExceptionMessage { get; set; }
    }
}
