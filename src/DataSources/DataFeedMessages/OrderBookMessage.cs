using POST.Models;
using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>
	/// Layout: type; StockCode str; MarketType str; OrderBookType str (OrderType); Price i32; Volume i64 (shares, 0 =
	/// level gone); Frequency i32; BrokerCode str (may be empty). One frame per changed price level.
	/// </summary>
	public class OrderBookMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.OrderBook;
		public String StockCode { get; }
		public MarketType MarketType { get; }
		public OrderType OrderBookType { get; }
		public Decimal Price { get; }
		public Decimal Volume { get; }
		public Decimal Frequency { get; }
		public String BrokerCode { get; }
		public OrderBookMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			StockCode = Parser.ReadPOSTString();
			MarketType = Parser.ReadEnum<MarketType>();
			OrderBookType = Parser.ReadEnum<OrderType>();
			Price = Parser.ReadInt32();
			Volume = Parser.ReadInt64();
			Frequency = Parser.ReadInt32();
			BrokerCode = Parser.ReadPOSTString();
			Parser = null;
		}
	}
}
