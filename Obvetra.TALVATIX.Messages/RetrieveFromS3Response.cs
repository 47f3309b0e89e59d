/*
 * Reply exported under the RetrieveFromS3Response key. It reports failure only through the
 * ExceptionOccurred flag and the ExceptionMessage text, with no other payload.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.Composition;
using DALNOVAN.Integration.Servicebus.Core;
using DALNOVAN.Integration.Servicebus.Extensions;

namespace Obvetra.TALVATIX.Messages
{
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.RetrieveFromS3Response)]
    [DataContract]
    public class RetrieveFromS3Response : MessageBaseExtensions
    {
        [DataMember]
        public Boolean ExceptionOccurred { get; set; }
        [DataMember]
        public String ExceptionMessage { get; set; }
    }
}
