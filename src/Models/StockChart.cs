/*
 * Keeps a stock's bars sorted by time slot with at most one bar per slot, so a bound chart can be
 * fed live bars one at a time. Only UpdateWithChartTuple keeps that order; bars put in through the
 * collection's own Add or Insert bypass it.
 */
using System;
using System.Collections.ObjectModel;

namespace POST.Models
{
    /// <summary>
    /// A stock's price bars in time order, one bar per minute or per day.
    /// </summary>
    public class StockChart : ObservableCollection<StockChartTuple>
    {
        public string StockCode { get; }
        public StockChartTimeUnit TimeUnit { get; }

        public StockChart(string stockCode, StockChartTimeUnit timeUnit)
        {
            StockCode = stockCode ?? throw new ArgumentNullException(nameof(stockCode));
            TimeUnit = timeUnit;
        }

        /// <summary>
        /// Puts a bar in its slot: a bar for a known slot replaces the held one unless it is
        /// older, any other is inserted in time order.
        /// </summary>
        public void UpdateWithChartTuple(StockChartTuple chartTuple)
        {
            // Scans from the newest bar back, so a bar for the latest slot is found on the first
            // step. With minute bars at 09:00, 09:01 and 09:03, a new 09:02:30 bar passes 09:03
            // (later), stops at 09:01 (earlier) and goes in at index 2.
            var slot = GetTimeSlot(chartTuple.Time);
            for (var i = Count - 1; i >= 0; i--)
            {
                var currSlot = GetTimeSlot(this[i].Time);
                if (currSlot == slot)
                {
                    // An older bar for a held slot, say 09:03:10 after 09:03:40, is dropped; an
                    // equal or later one replaces it and raises a Replace event.
                    if (chartTuple.Time >= this[i].Time) this[i] = chartTuple;
                    return;
                }
                if (currSlot < slot)
                {
                    Insert(i + 1, chartTuple);
                    return;
                }
            }
            // Reached on an empty chart or when the bar is earlier than every held one.
            Insert(0, chartTuple);
        }

        /// <summary>
        /// Minute charts drop seconds and below but keep the Kind; day charts keep only the date.
        /// </summary>
        DateTime GetTimeSlot(DateTime time) =>
            TimeUnit == StockChartTimeUnit.Minute ? new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind) : time.Date;
    }

    public class StockChartTuple
    {
        public DateTime Time { get; }
        public decimal Open { get; }
        public decimal High { get; }
        public decimal Low { get; }
        public decimal Close { get; }
        public decimal Volume { get; }

        public StockChartTuple(DateTime time, decimal open, decimal high, decimal low, decimal close, decimal volume)
        {
            Time = time;
            Open = open;
            High = high;
            Low = low;
            Close = close;
            Volume = volume;
        }
    }

    public class IndexChartTuple
    {
        public DateTime Time { get; }
        public decimal Open { get; }
        public decimal High { get; }
        public decimal Low { get; }
        public decimal Close { get; }
        public decimal Volume { get; }

        public IndexChartTuple(DateTime time, decimal open, decimal high, decimal low, decimal close, decimal volume)
        {
            Time = time;
            Open = open;
            High = high;
            Low = low;
            Close = close;
            Volume = volume;
        }
    }
}
