/*
 * Holds the composite index chart. Set replaces the chart and Clear empties it to null. Both
 * update actions change the current chart in place, and if no chart exists they first create a
 * minute-based chart named "COMPOSITE". Because updates return the same instance, a chart passed
 * to Set is itself changed by later updates. Any other action throws.
 */
using POST.DataSources.ApiResponses;
using POST.Models;
using System;
using Redux;
using static POST.Stores.CompositeChartStore.Actions;

namespace POST.Stores
{
    public class CompositeChartStore : Redux.Store<IndexChart>
    {
        /// <summary>
        /// No initial state is passed, and both update cases below handle a null state.
        /// </summary>
        public CompositeChartStore() : base(Reduce) { }

        private static IndexChart Reduce(IndexChart state, IAction action)
        {
            switch (action)
            {
                case Actions.Set a:
                    return a.IndexChart;

                case Actions.UpdateWithIntradayIndexChartData a:
                    // This covers both the start and the time after Clear. The first intraday
                    // batch then fills a new, empty chart.
                    if (state == null)
                    {
                        state = new IndexChart("COMPOSITE", IndexChartTimeUnit.Minute);
                    }

                    // The chart is changed in place and the same object is returned.
                    state.UpdateWithIntradayIndexChartData(a.Data);
                    return state;

                case Actions.UpdateWithChartTuple a:
                    // A live bar from the feed takes its slot in the chart, in place like the intraday data.
                    if (state == null)
                    {
                        state = new IndexChart("COMPOSITE", IndexChartTimeUnit.Minute);
                    }

                    state.UpdateWithChartTuple(a.ChartTuple);
                    return state;

                case Actions.Clear _:
                    // Null is reachable only from here or the start, because Set rejects null.
                    return null;

                default:
                    throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(CompositeChartStore)}.");
            }
        }

        /// <summary>
        /// These wrappers build the matching action and return whatever Dispatch returns.
        /// </summary>
        public IAction Set(IndexChart indexChart) => Dispatch(new Actions.Set(indexChart));

        public IAction UpdateWithIntradayIndexChartData(IntradayIndexChartData[] data) => Dispatch(new Actions.UpdateWithIntradayIndexChartData(data));

        public IAction UpdateWithChartTuple(IndexChartTuple chartTuple) => Dispatch(new Actions.UpdateWithChartTuple(chartTuple));

        public IAction Clear() => Dispatch(new Actions.Clear());

        internal static class Actions
        {
            public class Set : IAction
            {
                public IndexChart IndexChart { get; }

                public Set(IndexChart indexChart)
                {
                    // Refusing null keeps Set from being used as a second way to clear.
                    IndexChart = indexChart ?? throw new ArgumentNullException(nameof(indexChart));
                }
            }

            public class UpdateWithIntradayIndexChartData : IAction
            {
                public IntradayIndexChartData[] Data { get; }

                public UpdateWithIntradayIndexChartData(IntradayIndexChartData[] data) => Data = data ?? throw new ArgumentNullException(nameof(data));
            }

            public class UpdateWithChartTuple : IAction
            {
                public IndexChartTuple ChartTuple { get; }

                public UpdateWithChartTuple(IndexChartTuple chartTuple) => ChartTuple = chartTuple ?? throw new ArgumentNullException(nameof(chartTuple));
            }

            public class Clear : IAction { }
        }
    }
}
