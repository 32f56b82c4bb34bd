/*
 * Carries one broker's buy and sell frequency, volume and value for a market type, read field by
 * field in the order the layout lists.
 */
using POST.Models;
using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout: type; BrokerCode str; MarketType str (BrokerQuoteMarketType); BuyFreq, BuyVol, BuyVal, SellFreq, SellVol, SellVal i64.</summary>
	public class BrokerQuoteMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.BrokerQuote;
		public String BrokerCode { get; }
		public BrokerQuoteMarketType MarketType { get; }
		public Decimal BuyFreq { get; }
		public Decimal BuyVol { get; }
		public Decimal BuyVal { get; }
		public Decimal SellFreq { get; }
		public Decimal SellVol { get; }
		public Decimal SellVal { get; }
		public BrokerQuoteMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			BrokerCode = Parser.ReadPOSTString();
			MarketType = Parser.ReadEnum<BrokerQuoteMarketType>();
			// These six counts are read as raw Int64 and widened to Decimal, not divided by 10000
			// like dec fields, so a raw 250 stays 250.
			BuyFreq = Parser.ReadInt64();
			BuyVol = Parser.ReadInt64();
			BuyVal = Parser.ReadInt64();
			SellFreq = Parser.ReadInt64();
			SellVol = Parser.ReadInt64();
			SellVal = Parser.ReadInt64();
			Parser = null;
		}
	}
}
