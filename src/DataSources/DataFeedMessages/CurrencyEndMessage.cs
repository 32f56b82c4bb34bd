/*
 * A feed message with no payload. The base constructor checks its leading type byte against
 * CurrencyEnd, and the parser is then released.
 */
using System;
namespace POST.DataSources.DataFeedMessages {
    public class CurrencyEndMessage : DataFeedMessageBase {
        /// <summary>
        /// The base constructor reads this override before the derived body runs, so it must stay a
        /// constant.
        /// </summary>
        public override MessageType MessageType => MessageType.CurrencyEnd;
        public CurrencyEndMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) => Parser = null;
    }
}
