/*
 * Describes one broker sent during broker initialization, either read from a frame in wire order
 * or built from plain strings by the second constructor.
 */
using POST.Models;
using System;
namespace POST.DataSources.DataFeedMessages {
	/// <summary>Layout (MessageType.Broker): type; BrokerCode str; MarketType str (BrokerQuoteMarketType); BrokerName str; BrokerType i32.</summary>
	public class BrokerInitMessage : DataFeedMessageBase {
		public override MessageType MessageType => MessageType.Broker;
		public String BrokerCode { get; }
		public BrokerQuoteMarketType MarketType { get; }
		public String BrokerName { get; }
		public Int32 BrokerType { get; }
		public BrokerInitMessage(byte[] buffer, Int32 bufferOffset, Int32 bufferSize) : base(buffer, bufferOffset, bufferSize) {
			BrokerCode = Parser.ReadPOSTString();
			MarketType = Parser.ReadEnum<BrokerQuoteMarketType>();
			BrokerName = Parser.ReadPOSTString();
			BrokerType = Parser.ReadInt32();
			Parser = null;
		}
		public BrokerInitMessage(String brokerCode, String marketType, String brokerName, Int32 brokerType) {
			BrokerCode = brokerCode;
			// Enum.Parse throws when marketType matches no member name, but unlike ReadEnum it
			// accepts a numeric string even when that value is undefined.
			MarketType = (BrokerQuoteMarketType)Enum.Parse(typeof(BrokerQuoteMarketType), marketType);
			BrokerName = brokerName;
			BrokerType = brokerType;
		}
	}
}
