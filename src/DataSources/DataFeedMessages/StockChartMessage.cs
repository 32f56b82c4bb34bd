using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout: type; StockCode str; Time datetime str; Open, High, Low, Close dec; Volume i64. Also carries index bars (StockCode = index code).</summary>
	public class StockChartMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.StockChart;
		public String StockCode { get; }
		public DateTime Time { get; }
		public Decimal Open { get; }
		public Decimal High { get; }
		public Decimal Low { get; }
		public Decimal Close { get; }
		public Decimal Volume { get; }
		public StockChartMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			StockCode = Parser.ReadPOSTString();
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
