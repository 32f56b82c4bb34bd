/*
 * Decodes a binary stock quote after the base constructor has checked the StockQuote type byte.
 * Fields are read in a fixed wire order: the code and market strings first, then prices and
 * running totals. Zero prices, and zero best bid, best offer and last trade volume values, become
 * null. The trailing block is optional: if reading it throws, every field in it is left null, so a
 * quote without that block still builds.
 */
using POST.Models;
using System;
namespace POST.DataSources.DataFeedMessages {
	public class StockQuoteMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.StockQuote;
		public String StockCode { get; }
		public MarketType MarketType { get; }
		/// <summary>
		/// Nullable prices are null when the wire value was zero.
		/// </summary>
		public Decimal? Previous { get; }
		public Decimal? Open { get; }
		public Decimal? High { get; }
		public Decimal? Low { get; }
		public Decimal? Last { get; }
		public Decimal Volume { get; }
		public Decimal Value { get; }
		public Decimal Frequency { get; }
		public Decimal TotalForeignSellVolume { get; }
		public Decimal TotalForeignSellValue { get; }
		public Decimal TotalForeignBuyVolume { get; }
		public Decimal TotalForeignBuyValue { get; }
		/// <summary>
		/// Optional tail values, each null when the tail could not be read in full.
		/// </summary>
		public Decimal? TotalForeignSellFrequency => totalForeignSellFrequency;
		private readonly Decimal? totalForeignSellFrequency;
		public Decimal? TotalForeignBuyFrequency => totalForeignBuyFrequency;
		private readonly Decimal? totalForeignBuyFrequency;
		public Decimal? BestBidPrice => bestBidPrice;
		private readonly Decimal? bestBidPrice;
		public Decimal? BestBidVolume => bestBidVolume;
		private readonly Decimal? bestBidVolume;
		public Decimal? BestOfferPrice => bestOfferPrice;
		private readonly Decimal? bestOfferPrice;
		public Decimal? BestOfferVolume => bestOfferVolume;
		private readonly Decimal? bestOfferVolume;
		public Decimal? LastTradeVolume => lastTradeVolume;
		private readonly Decimal? lastTradeVolume;
		public Decimal? TotalDomesticBuyFrequency => totalDomesticBuyFrequency;
		private readonly Decimal? totalDomesticBuyFrequency;
		public Decimal? TotalDomesticBuyValue => totalDomesticBuyValue;
		private readonly Decimal? totalDomesticBuyValue;
		public Decimal? TotalDomesticBuyVolume => totalDomesticBuyVolume;
		private readonly Decimal? totalDomesticBuyVolume;
		public Decimal? TotalDomesticSellFrequency => totalDomesticSellFrequency;
		private readonly Decimal? totalDomesticSellFrequency;
		public Decimal? TotalDomesticSellValue => totalDomesticSellValue;
		private readonly Decimal? totalDomesticSellValue;
		public Decimal? TotalDomesticSellVolume => totalDomesticSellVolume;
		private readonly Decimal? totalDomesticSellVolume;
		/// <summary>
		/// Reads strictly in wire order, starting just past the type byte. Moving any read shifts
		/// every later field.
		/// </summary>
		public StockQuoteMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			StockCode = Parser.ReadPOSTString();
			// An unknown market string aborts construction with ArgumentException instead of
			// defaulting, unlike StockInitMessage2, which falls back to RG.
			String market = Parser.ReadPOSTString();
			if (Enum.TryParse(market, out MarketType marketType))
				MarketType = marketType;
			else
				throw new ArgumentException(market + " is not a valid MarketType value.");
			// Prices arrive as Int32 and widen to Decimal, e.g. an Open of 0 becomes null while
			// 1250 becomes 1250.
			Previous = NullIfZero(Parser.ReadInt32());
			Open = NullIfZero(Parser.ReadInt32());
			High = NullIfZero(Parser.ReadInt32());
			Low = NullIfZero(Parser.ReadInt32());
			Last = NullIfZero(Parser.ReadInt32());
			// Volume, Value and the foreign totals are Int64 on the wire and Frequency is Int32.
			// Zero stays 0 here rather than null.
			Volume = Parser.ReadInt64();
			Value = Parser.ReadInt64();
			Frequency = Parser.ReadInt32();
			TotalForeignSellVolume = Parser.ReadInt64();
			TotalForeignSellValue = Parser.ReadInt64();
			TotalForeignBuyVolume = Parser.ReadInt64();
			TotalForeignBuyValue = Parser.ReadInt64();
			// In the tail, frequencies and domestic totals keep zero, while best bid, best offer
			// and last trade volume map zero to null.
			try {
				totalForeignSellFrequency = Parser.ReadInt64();
				totalForeignBuyFrequency = Parser.ReadInt64();
				bestBidPrice = NullIfZero(Parser.ReadInt32());
				bestBidVolume = NullIfZero(Parser.ReadInt64());
				bestOfferPrice = NullIfZero(Parser.ReadInt32());
				bestOfferVolume = NullIfZero(Parser.ReadInt64());
				lastTradeVolume = NullIfZero(Parser.ReadInt64());
				totalDomesticBuyFrequency = Parser.ReadInt64();
				totalDomesticBuyValue = Parser.ReadInt64();
				totalDomesticBuyVolume = Parser.ReadInt64();
				totalDomesticSellFrequency = Parser.ReadInt64();
				totalDomesticSellValue = Parser.ReadInt64();
				totalDomesticSellVolume = Parser.ReadInt64();
			} catch {
				// Any exception in the tail throws away values already read, so callers see either
				// the whole tail or none of it.
				totalForeignSellFrequency = null; totalForeignBuyFrequency = null; bestBidPrice = null; bestBidVolume = null; bestOfferPrice = null; bestOfferVolume = null; lastTradeVolume = null; totalDomesticBuyFrequency = null; totalDomesticBuyValue = null; totalDomesticBuyVolume = null; totalDomesticSellFrequency = null; totalDomesticSellValue = null; totalDomesticSellVolume = null;
            }
			// Drops the parser once every field is copied out; it is never used after
			// construction.
			Parser = null;
        }
		/// <summary>
		/// One overload for each wire width. Zero gives default(Decimal?), which is null; otherwise
		/// the integer converts implicitly to Decimal.
		/// </summary>
		private static Decimal? NullIfZero(Int32 i) => i == 0 ? default(Decimal?) : i;
		private static Decimal? NullIfZero(Int64 l) => l == 0 ? default(Decimal?) : l;
	}
}
