using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout: type; IndexCode str; Time datetime str; Open, High, Low, Close dec; Volume i64. The live bar of a subscribed index chart.</summary>
	public class IndexChartMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.IndexChart;
		public String IndexCode { get; }
		public DateTime Time { get; }
		public Decimal Open { get; }
		public Decimal High { get; }
		public Decimal Low { get; }
		public Decimal Close { get; }
		public Decimal Volume { get; }
		public IndexChartMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			IndexCode = Parser.ReadPOSTString();
			Time = Parser.ReadDateTime();
			Open = Parser.ReadDecimal();
			High = Parser.ReadDecimal();
			Low = Parser.ReadDecimal();
			Close = Parser.ReadDecimal();
			Volume = Parser.ReadInt64();
			Parser = null;
		}
	}
}
