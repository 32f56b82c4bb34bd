using POST.Models;
using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout: type; StockCode str; MarketType str; Price i32; BuyVolume i64; SellVolume i64; Frequency i32. Volume traded at one price.</summary>
	public class TradeBookMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.TradeBook;
		public String StockCode { get; }
		public MarketType MarketType { get; }
		public Decimal Price { get; }
		public Decimal BuyVolume { get; }
		public Decimal SellVolume { get; }
		public Decimal Frequency { get; }
		public TradeBookMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			StockCode = Parser.ReadPOSTString();
			MarketType = Parser.ReadEnum<MarketType>();
			Price = Parser.ReadInt32();
			BuyVolume = Parser.ReadInt64();
			SellVolume = Parser.ReadInt64();
			Frequency = Parser.ReadInt32();
			Parser = null;
		}
	}
}
