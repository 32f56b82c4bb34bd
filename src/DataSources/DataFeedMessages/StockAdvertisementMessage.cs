/*
 * Holds one broker advertisement for a stock on a negotiated market, decoded field by field; an
 * unknown market or order type name throws.
 */
using POST.Models;
using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout: type; StockCode str; MarketType str; OrderType str; Price i32; Volume i64; BrokerCode str. A negotiated-market advertisement.</summary>
	public class StockAdvertisementMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.StockAdvertisement;
		public String StockCode { get; }
		public MarketType MarketType { get; }
		public OrderType OrderType { get; }
		public Decimal Price { get; }
		public Decimal Volume { get; }
		public String BrokerCode { get; }
		public StockAdvertisementMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			StockCode = Parser.ReadPOSTString();
			MarketType = Parser.ReadEnum<MarketType>();
			OrderType = Parser.ReadEnum<OrderType>();
			// Price is a plain Int32, not a scaled dec, so a raw 1500 is a price of 1500.
			Price = Parser.ReadInt32();
			Volume = Parser.ReadInt64();
			BrokerCode = Parser.ReadPOSTString();
			Parser = null;
		}
	}
}
