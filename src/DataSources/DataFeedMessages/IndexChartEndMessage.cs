/*
 * Ends an index chart answer for one index code; the constructor reads that code and then clears
 * Parser, as the frame holds nothing else.
 */
using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout: type; IndexCode str.</summary>
	public class IndexChartEndMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.IndexChartEnd;
		public String IndexCode { get; }
		public IndexChartEndMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			IndexCode = Parser.ReadPOSTString();
			Parser = null;
		}
	}
}
