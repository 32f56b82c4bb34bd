/*
 * Holds one stock's chart together with the time unit it is built in, as a Redux store whose state
 * is a pair of StockChartTimeUnit and StockChart. The chart slot starts empty. The first
 * StockChartMessage, itself dispatched as an action, creates the chart, and later messages extend
 * it only when their stock code matches. The other actions reset the pair when the wanted time
 * unit or stock changes, so messages for the next stock can start a fresh chart.
 */
using System;
using POST.DataSources.DataFeedMessages;
using POST.Models;
using Redux;
using ValueTuple = System.ValueTuple;

// ReSharper disable once CheckNamespace
namespace POST.Stores
{
    public class StockChartStore : Store<ValueTuple<StockChartTimeUnit, StockChart>>
    {
        public StockChartStore() : base(Reduce,
            new ValueTuple<StockChartTimeUnit, StockChart>(StockChartTimeUnit.Minute, default))
        {
        }

        private static ValueTuple<StockChartTimeUnit, StockChart> Reduce(ValueTuple<StockChartTimeUnit, StockChart> state,
            IAction action)
        {
            switch (action)
            {
                case StockChartMessage stockChart:
                    var chartTuple = new StockChartTuple(stockChart.Time, stockChart.Open, stockChart.High, stockChart.Low,
                        stockChart.Close, stockChart.Volume);
                    // When a chart exists, a message for another stock is dropped and the state is
                    // returned unchanged. A matching message extends the chart in place, keeping
                    // the same state reference.
                    if (state.Item2 != null)
                    {
                        if (state.Item2.StockCode == stockChart.StockCode)
                            state.Item2.UpdateWithChartTuple(chartTuple);
                        return state;
                    }
                    else
                    {
                        // With no chart yet, any message starts one for its own stock code in the
                        // current time unit. The collection initializer adds this first tuple to
                        // it.
                        return new ValueTuple<StockChartTimeUnit, StockChart>(
                            state.Item1,
                            new StockChart(stockChart.StockCode, state.Item1) {chartTuple});
                    }
                case Actions.ClearChart clearChart:
                    // Resets both parts: the unit returns to Minute and the chart to empty,
                    // whatever unit was set before.
                    return new ValueTuple<StockChartTimeUnit, StockChart>(StockChartTimeUnit.Minute, default);
                case Actions.SetTimeUnit changeStockChartTimeUnit:
                    // Choosing the unit already in use keeps the chart. A different unit drops it,
                    // so the next message rebuilds the chart in the new unit.
                    return state.Item1 == changeStockChartTimeUnit.TimeUnit
                        ? state
                        : new ValueTuple<StockChartTimeUnit, StockChart>(changeStockChartTimeUnit.TimeUnit, null);
                case Actions.ClearChartIfStockCodeDoesntMatch clearChartIfStockCodeDoesntMatch:
                    // Keeps the chart only when it exists for the given code. A missing chart also
                    // counts as a mismatch and stays empty, with the unit unchanged.
                    return state.Item2?.StockCode != clearChartIfStockCodeDoesntMatch.StockCode
                        ? new ValueTuple<StockChartTimeUnit, StockChart>(state.Item1, null)
                        : state;
                case Actions.SetTimeUnitAndClearChartIfStockCodeDoesntMatch setTimeUnitAndClearChartIfStockCodeDoesntMatch:
                    // Clears the chart when either the unit or the stock differs, and then sets
                    // the requested unit. For example, state Minute with a chart for A, given
                    // Minute and B, gives Minute with no chart, because the codes differ.
                    return state.Item1 != setTimeUnitAndClearChartIfStockCodeDoesntMatch.TimeUnit ||
                           state.Item2?.StockCode != setTimeUnitAndClearChartIfStockCodeDoesntMatch.StockCode
                        ? new ValueTuple<StockChartTimeUnit, StockChart>(
                            setTimeUnitAndClearChartIfStockCodeDoesntMatch.TimeUnit, null)
                        : state;
                default:
                    throw new NotImplementedException(
                        $"Action {action.GetType()} is not supported in {nameof(StockChartStore)}.");
            }
        }

        private class Actions
        {
            public class ClearChart : IAction
            {
            }
            public class SetTimeUnit : IAction
            {
                public SetTimeUnit(StockChartTimeUnit timeUnit)
                {
                    TimeUnit = timeUnit;
                }

                public StockChartTimeUnit TimeUnit { get; }
            }
            public class ClearChartIfStockCodeDoesntMatch : IAction
            {
                public ClearChartIfStockCodeDoesntMatch(string stockCode)
                {
                    // The code is required, because the reducer compares it with the chart's stock
                    // code.
                    StockCode = stockCode ?? throw new ArgumentNullException(nameof(stockCode));
                }

                public string StockCode { get; }
            }
            public class SetTimeUnitAndClearChartIfStockCodeDoesntMatch : IAction
            {
                public SetTimeUnitAndClearChartIfStockCodeDoesntMatch(StockChartTimeUnit timeUnit, string stockCode)
                {
                    TimeUnit = timeUnit;
                    StockCode = stockCode ?? throw new ArgumentNullException(nameof(stockCode));
                }

                public StockChartTimeUnit TimeUnit { get; }
                public string StockCode { get; }
            }
        }

        public IAction ClearChart()
        {
            return Dispatch(new Actions.ClearChart());
        }

        public IAction SetTimeUnit(StockChartTimeUnit timeUnit)
        {
            return Dispatch(new Actions.SetTimeUnit(timeUnit));
        }

        public IAction ClearChartIfStockCodeDoesntMatch(string stockCode)
        {
            return Dispatch(new Actions.ClearChartIfStockCodeDoesntMatch(stockCode));
        }
        public IAction SetTimeUnitAndClearChartIfStockCodeDoesntMatch(StockChartTimeUnit timeUnit, string stockCode)
        {
            return Dispatch(new Actions.SetTimeUnitAndClearChartIfStockCodeDoesntMatch(timeUnit, stockCode));
        }
    }
}
