namespace POST.DataSources.DataFeedMessages {
	/// <summary>
	/// The first byte of every frame body. Frame: [u16 big-endian body length][type byte][payload]. Payload
	/// integers are big-endian; "str" is a u16 big-endian byte count then UTF-8; "dec" is an Int64 holding the
	/// value times 10000; enums (MarketType, OrderType ...) travel as their name in a str.
	/// </summary>
	public enum MessageType : byte {
		StockInit = 1, StockInitEnd = 2, StockQuote = 3, IndexQuote = 4, Broker = 5, BrokerEnd = 6, BrokerQuote = 7,
		OrderBook = 8, TradeBook = 9, RunningTrade = 10, StockChart = 11, StockChartEnd = 12, IndexChart = 13,
		IndexChartEnd = 14, RegionalIndex = 15, RegionalIndexEnd = 16, Currency = 17, CurrencyEnd = 18,
		StockSummary = 19, OrderTracking = 20, StockAdvertisement = 21, NewsList = 22, NewsListEnd = 23,
		NewsDetails = 24, Fundamental = 25, String = 26, Transaction = 27, BrokerSummary = 28, BrokerDetail = 29,
		ServerRequestPing = 30, ServerResponsePing = 31,
	}
}
