/*
 * A payload-free RegionalIndexEnd marker. Construction only checks the first byte of the segment,
 * then drops the parser reference.
 */
using System;
namespace POST.DataSources.DataFeedMessages {
    public class RegionalIndexEndMessage : DataFeedMessageBase {
        public override MessageType MessageType => MessageType.RegionalIndexEnd;
        public RegionalIndexEndMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) => Parser = null;
    }
}
