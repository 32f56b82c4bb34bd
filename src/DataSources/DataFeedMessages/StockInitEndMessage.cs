/*
 * Decodes only the StockInitEnd type byte from the buffer and keeps nothing else from it except
 * Size.
 */
using System;
namespace POST.DataSources.DataFeedMessages {
    public class StockInitEndMessage : DataFeedMessageBase {
        public override MessageType MessageType => MessageType.StockInitEnd;
        public StockInitEndMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) => Parser = null;
    }
}
