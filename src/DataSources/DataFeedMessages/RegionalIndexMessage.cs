/*
 * Holds one regional index's prices and volume; the constructor consumes the frame sequentially,
 * so each read must stay in the order the layout gives.
 */
using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout: type; Code str; TypeOrRegion str; Previous, Open, High, Low, Last dec; Volume i64.</summary>
	public class RegionalIndexMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.RegionalIndex;
		public String Code { get; }
		public String TypeOrRegion { get; }
		public Decimal Previous { get; }
		public Decimal Open { get; }
		public Decimal High { get; }
		public Decimal Low { get; }
		public Decimal Last { get; }
		public Decimal Volume { get; }
		public RegionalIndexMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			Code = Parser.ReadPOSTString();
			TypeOrRegion = Parser.ReadPOSTString();
			Previous = Parser.ReadDecimal();
			Open = Parser.ReadDecimal();
			High = Parser.ReadDecimal();
			Low = Parser.ReadDecimal();
			Last = Parser.ReadDecimal();
			// Volume is an unscaled Int64, unlike the five prices before it, which ReadDecimal
			// divides by 10000.
			Volume = Parser.ReadInt64();
			Parser = null;
		}
	}
}
