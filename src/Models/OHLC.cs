namespace POST.Models
{
    /// <summary>
    /// Open, high, low and close of one period.
    /// </summary>
    public struct OHLC
    {
        public decimal Open { get; }
        public decimal High { get; }
        public decimal Low { get; }
        public decimal Close { get; }

        public OHLC(decimal open, decimal high, decimal low, decimal close)
        {
            Open = open;
            High = high;
            Low = low;
            Close = close;
        }
    }
}
