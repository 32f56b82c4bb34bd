/*
 * Holds one index's daily quote: prices decoded from scaled decimals and volume, value and
 * frequency as plain counts, read strictly in layout order.
 */
using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout: type; IndexCode str; Previous, Open, High, Low, Last dec; Volume i64; Value i64; Frequency i64.</summary>
	public class IndexQuoteMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.IndexQuote;
		public String IndexCode { get; }
		public Decimal Previous { get; }
		public Decimal Open { get; }
		public Decimal High { get; }
		public Decimal Low { get; }
		public Decimal Last { get; }
		public Decimal Volume { get; }
		public Decimal Value { get; }
		public Decimal Frequency { get; }
		public IndexQuoteMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			IndexCode = Parser.ReadPOSTString();
			// ReadDecimal divides by 10000, so a raw 71234500 gives 7123.45; the three trailing
			// fields use ReadInt64 and keep their raw size.
			Previous = Parser.ReadDecimal();
			Open = Parser.ReadDecimal();
			High = Parser.ReadDecimal();
			Low = Parser.ReadDecimal();
			Last = Parser.ReadDecimal();
			Volume = Parser.ReadInt64();
			Value = Parser.ReadInt64();
			Frequency = Parser.ReadInt64();
			Parser = null;
		}
	}
}
