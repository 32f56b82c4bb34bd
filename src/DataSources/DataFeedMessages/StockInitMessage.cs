/*
 * Describes one stock from the initial stock list: identity, lot size, share count, remarks and
 * previous price, read in layout order.
 */
using POST.Models;
using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout: type; StockCode str; MarketType str; StockName str; SharesPerLot i64; TotalShare i64; Remarks str; PrevPrice i32 (0 = none).</summary>
	public class StockInitMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.StockInit;
		public String StockCode { get; }
		public MarketType MarketType { get; }
		public String StockName { get; }
		public Int64 SharesPerLot { get; }
		public Int64 TotalShare { get; }
		public String Remarks { get; }
		public Decimal? PrevPrice { get; }
		public StockInitMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			StockCode = Parser.ReadPOSTString();
			MarketType = Parser.ReadEnum<MarketType>();
			StockName = Parser.ReadPOSTString();
			SharesPerLot = Parser.ReadInt64();
			TotalShare = Parser.ReadInt64();
			Remarks = Parser.ReadPOSTString();
			Int32 previous = Parser.ReadInt32();
			// A raw 0 becomes null so consumers can tell a missing previous price from a real one;
			// a raw 1500 becomes 1500.
			PrevPrice = previous == 0 ? default(Decimal?) : previous;
			Parser = null;
		}
	}
}
