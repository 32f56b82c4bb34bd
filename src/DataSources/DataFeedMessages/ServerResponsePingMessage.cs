/*
 * A ServerResponsePing message made only of the type byte, which the base constructor checks. The
 * parser is cleared right after.
 */
using System;
namespace POST.DataSources.DataFeedMessages {
    public class ServerResponsePingMessage : DataFeedMessageBase {
        public override MessageType MessageType => MessageType.ServerResponsePing;
        public ServerResponsePingMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) => Parser = null;
    }
}
