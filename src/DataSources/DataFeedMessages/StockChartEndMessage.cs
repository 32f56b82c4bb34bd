using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout: type; StockCode str. Ends the bars of one StockChart answer.</summary>
	public class StockChartEndMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.StockChartEnd;
		public String StockCode { get; }
		public StockChartEndMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			StockCode = Parser.ReadPOSTString();
			Parser = null;
		}
	}
}
