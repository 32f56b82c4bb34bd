/*
 * Decodes one OrderTracking frame body into read-only fields, in the order the layout lists them,
 * because each parser read advances past the bytes before it.
 */
using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout: type; OrderTrackingCode str; OrderNo i64; Time datetime str; Status str; Volume i64; Remaining i64 (shares).</summary>
	public class OrderTrackingMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.OrderTracking;
		public String OrderTrackingCode { get; }
		public Int64 OrderNo { get; }
		public DateTime Time { get; }
		public String Status { get; }
		public Decimal Volume { get; }
		public Decimal Remaining { get; }
		public OrderTrackingMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			OrderTrackingCode = Parser.ReadPOSTString();
			OrderNo = Parser.ReadInt64();
			// A str not shaped "yyyy-MM-dd HH:mm:ss" makes ParseExact throw.
			Time = Parser.ReadDateTime();
			Status = Parser.ReadPOSTString();
			Volume = Parser.ReadInt64();
			Remaining = Parser.ReadInt64();
			// Clears Parser once the last field is read, so the message holds no reference to the
			// reader.
			Parser = null;
		}
	}
}
