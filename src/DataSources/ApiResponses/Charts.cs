using System;

namespace POST.DataSources.ApiResponses
{
    /// <summary>One minute of the composite index; Date is UTC.</summary>
    public class IntradayIndexChartData
    {
        public DateTime Date { get; set; }
        public decimal Open { get; set; }
        public decimal High { get; set; }
        public decimal Low { get; set; }
        public decimal Close { get; set; }
    }

    /// <summary>Today's closes of one stock, oldest first; null where a slot had no trade.</summary>
    public class SparkLineData
    {
        public string StockCode { get; set; }
        public decimal Previous { get; set; }
        public decimal?[] Closes { get; set; }
    }

    /// <summary>The same, one close per ten minutes.</summary>
    public class IntradaySparkLineData : SparkLineData
    {
    }

    public class BrokerAccDist
    {
        public BrokerAccDist(string code, decimal sellTVol, decimal sellTVal, decimal buyTVol, decimal buyTVal, decimal netVol)
        {
            BrokerCode = code;
            SellTVol = sellTVol;
            BuyTVol = buyTVol;
            NetTVol = netVol;
        }

        public string BrokerCode { get; }
        public decimal SellTVol { get; }
        public decimal BuyTVol { get; }
        public decimal NetTVol { get; }
    }
}
