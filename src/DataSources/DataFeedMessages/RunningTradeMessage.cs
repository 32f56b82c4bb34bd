using POST.Models;
using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>
	/// Layout: type; StockCode str; StockType byte; Time str ("HH:mm:ss"); MarketType str; Previous i32; Price i32;
	/// VolumeLot i64; BuyerCode str; BuyerType str ("D"/"F"); SellerCode str; SellerType str; TradeType str.
	/// </summary>
	public class RunningTradeMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.RunningTrade;
		public String StockCode { get; }
		public Int32 StockType { get; }
		public String Time { get; }
		public MarketType MarketType { get; }
		public Decimal Previous { get; }
		public Decimal Price { get; }
		public Decimal VolumeLot { get; }
		public String BuyerCode { get; }
		public String BuyerType { get; }
		public String SellerCode { get; }
		public String SellerType { get; }
		public String TradeType { get; }
		public RunningTradeMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			StockCode = Parser.ReadPOSTString();
			StockType = Parser.ReadByte();
			Time = Parser.ReadPOSTString();
			MarketType = Parser.ReadEnum<MarketType>();
			Previous = Parser.ReadInt32();
			Price = Parser.ReadInt32();
			VolumeLot = Parser.ReadInt64();
			BuyerCode = Parser.ReadPOSTString();
			BuyerType = Parser.ReadPOSTString();
			SellerCode = Parser.ReadPOSTString();
			SellerType = Parser.ReadPOSTString();
			TradeType = Parser.ReadPOSTString();
			Parser = null;
		}
	}
}
