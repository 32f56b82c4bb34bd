/*
 * Holds the market movers view mode. It starts from AppSettings.MarketMoversViewMode, and each
 * SetViewMode writes the new mode back to that setting before returning it. Any other action
 * throws.
 */
using POST.Models;
using System;
using Redux;
using static POST.Stores.MarketMoversViewModeStore.Actions;

namespace POST.Stores
{
    public class MarketMoversViewModeStore : Redux.Store<ViewMode>
    {
        public MarketMoversViewModeStore() : base(Reduce, initialState: AppSettings.MarketMoversViewMode) { }

        private static ViewMode Reduce(ViewMode state, IAction action)
        {
            switch (action)
            {
                case SetViewMode a:
                    var newState = a.ViewMode;
                    // Persisting inside the reducer keeps the setting equal to the state after
                    // every dispatch.
                    AppSettings.MarketMoversViewMode = newState;
                    return newState;

                default:
                    throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(MarketMoversViewModeStore)}.");
            }
        }

        public IAction SetViewMode(ViewMode viewMode) => Dispatch(new SetViewMode(viewMode));

        internal static class Actions
        {
            public class SetViewMode : IAction
            {
                public ViewMode ViewMode { get; }

                public SetViewMode(ViewMode viewMode) => ViewMode = viewMode;
            }
        }
    }
}
