/*
 * A ServerRequestPing message that holds nothing but its type byte. A mismatched first byte makes
 * the base constructor throw ArgumentException.
 */
using System;
namespace POST.DataSources.DataFeedMessages {
    public class ServerRequestPingMessage : DataFeedMessageBase {
        public override MessageType MessageType => MessageType.ServerRequestPing;
        public ServerRequestPingMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) => Parser = null;
    }
}
