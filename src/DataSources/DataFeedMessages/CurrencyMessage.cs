using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout: type; Code str (e.g. "USDIDR"); Type str; Bid, Ask, Last dec; Date str ("yyyy-MM-dd HH:mm:ss").</summary>
	public class CurrencyMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.Currency;
		public String Code { get; }
		public String Type { get; }
		public Decimal Bid { get; }
		public Decimal Ask { get; }
		public Decimal Last { get; }
		public String Date { get; }
		public CurrencyMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			Code = Parser.ReadPOSTString();
			Type = Parser.ReadPOSTString();
			Bid = Parser.ReadDecimal();
			Ask = Parser.ReadDecimal();
			Last = Parser.ReadDecimal();
			Date = Parser.ReadPOSTString();
			Parser = null;
		}
	}
}
