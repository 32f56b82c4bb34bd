/*
 * Holds one broker's trading totals in one stock, split into domestic and foreign, buy and sell,
 * each with value, volume and frequency.
 */
using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>
	/// Layout: type; StockCode str; BrokerCode str; then i64 each: D_Buy_Value, D_Buy_Volume, D_Buy_Frequency,
	/// D_Sell_Value, D_Sell_Volume, D_Sell_Frequency, F_Buy_Value ... F_Sell_Frequency (D domestic, F foreign).
	/// </summary>
	public class StockSummaryMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.StockSummary;
		public String StockCode { get; }
		public String BrokerCode { get; }
		public Decimal D_Buy_Value { get; }
		public Decimal D_Buy_Volume { get; }
		public Decimal D_Buy_Frequency { get; }
		public Decimal D_Sell_Value { get; }
		public Decimal D_Sell_Volume { get; }
		public Decimal D_Sell_Frequency { get; }
		public Decimal F_Buy_Value { get; }
		public Decimal F_Buy_Volume { get; }
		public Decimal F_Buy_Frequency { get; }
		public Decimal F_Sell_Value { get; }
		public Decimal F_Sell_Volume { get; }
		public Decimal F_Sell_Frequency { get; }
		public StockSummaryMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			StockCode = Parser.ReadPOSTString();
			BrokerCode = Parser.ReadPOSTString();
			// The twelve counts are read as unscaled Int64 in a fixed order: value, volume,
			// frequency; buy before sell; domestic before foreign. Swapping two reads would
			// silently give one figure another's value, since all have the same width.
			D_Buy_Value = Parser.ReadInt64(); D_Buy_Volume = Parser.ReadInt64(); D_Buy_Frequency = Parser.ReadInt64();
			D_Sell_Value = Parser.ReadInt64(); D_Sell_Volume = Parser.ReadInt64(); D_Sell_Frequency = Parser.ReadInt64();
			F_Buy_Value = Parser.ReadInt64(); F_Buy_Volume = Parser.ReadInt64(); F_Buy_Frequency = Parser.ReadInt64();
			F_Sell_Value = Parser.ReadInt64(); F_Sell_Volume = Parser.ReadInt64(); F_Sell_Frequency = Parser.ReadInt64();
			// Clearing Parser leaves the message with only its decoded fields.
			Parser = null;
		}
	}
}
