/*
 * Holds the chart mode. It starts from AppSettings.ChartMode, and each SetChartMode writes the new
 * mode back to that setting before returning it, so the setting and the store stay equal. Any
 * other action throws.
 */
using POST.Models;
using System;
using Redux;
using static POST.Stores.ChartModeStore.Actions;

namespace POST.Stores
{
    public class ChartModeStore : Redux.Store<ChartMode>
    {
        public ChartModeStore() : base(Reduce, initialState: AppSettings.ChartMode) { }

        private static ChartMode Reduce(ChartMode state, IAction action)
        {
            switch (action)
            {
                case SetChartMode a:
                    var newState = a.ChartMode;
                    // The setting is written inside the reducer, so every dispatch of SetChartMode
                    // persists the value, even when it is unchanged.
                    AppSettings.ChartMode = newState;
                    return newState;

                default:
                    throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(ChartModeStore)}.");
            }
        }

        public IAction SetChartMode(ChartMode chartMode) => Dispatch(new SetChartMode(chartMode));

        internal static class Actions
        {
            public class SetChartMode : IAction
            {
                public ChartMode ChartMode { get; }

                public SetChartMode(ChartMode chartMode) => ChartMode = chartMode;
            }
        }
    }
}
