/*
 * Reply exported under the PostToS3Response key, carrying just an exception flag and message. The
 * blank line before the class does not detach the attributes above it.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.Composition;
using DALNOVAN.Integration.Servicebus.Core;
using DALNOVAN.Integration.Servicebus.Extensions;

namespace Obvetra.TALVATIX.Messages
{
    [Export(typeof(IMessageBase))]
    [ExportMetadata("MessageType", MessageRegistry.PostToS3Response)]
    [DataContract]

    public class PostToS3Response : MessageBaseExtensions
    {
        [DataMember]
        public Boolean ExceptionOccurred { get; set; }
        [DataMember]
        public String ExceptionMessage { get; set; }
    }
}
