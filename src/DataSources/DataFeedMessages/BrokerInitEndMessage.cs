/*
 * Ends the broker list; its frame holds only the type byte, so the constructor reads nothing and
 * just clears Parser.
 */
using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout (MessageType.BrokerEnd): type only.</summary>
	public class BrokerInitEndMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.BrokerEnd;
		public BrokerInitEndMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) => Parser = null;
	}
}
