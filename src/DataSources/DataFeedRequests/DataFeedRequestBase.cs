using System;
using System.Collections.Generic;
using System.Text;

namespace POST.DataSources.DataFeedRequests
{
    /// <summary>
    /// A request frame: [u16 big-endian body length][RequestType byte][Fields, each a str: u16 big-endian byte count
    /// then UTF-8]. Enums and stock ids go as names (StockId = code str then market str).
    /// </summary>
    public abstract class DataFeedRequestBase
    {
        public abstract RequestType RequestType { get; }

        protected virtual string[] Fields => new string[0];

        public byte[] ToBinary()
        {
            var body = new List<byte> { (byte)RequestType };
            foreach (string field in Fields)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(field ?? "");
                body.Add((byte)(bytes.Length >> 8));
                body.Add((byte)bytes.Length);
                body.AddRange(bytes);
            }
            body.InsertRange(0, new[] { (byte)(body.Count >> 8), (byte)body.Count });
            return body.ToArray();
        }
    }

    public enum RequestType : byte
    {
        DesktopMode = 1, SubscribeAllIndexQuotes = 2, StockInit = 3, SubscribeStockQuote = 4, UnsubscribeStockQuote = 5,
        SubscribeAllStockQuotes = 6, UnsubscribeAllStockQuotes = 7, BrokerInit = 8, IndexChartInit = 9,
        SubscribeIndexChartQuote = 10, UnsubscribeIndexChartQuote = 11, SubscribeOrderBook = 12,
        SubscribeRunningTrade = 13, CurrencyInit = 14, RegionalIndexInit = 15, SubscribeStockSummary = 16, StockChartInit = 17,
        SubscribeStockAdvertisement = 18,
        SubscribeOrderTracking = 19,
    }
}
