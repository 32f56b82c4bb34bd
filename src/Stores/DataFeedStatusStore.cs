/*
 * Holds the data feed's connection status. It starts as Unconnected, and SetStatus replaces it
 * with whatever status is given, without checking the order of transitions. Any other action
 * throws.
 */
using POST.DataSources;
using System;
using Redux;
using static POST.Stores.DataFeedStatusStore.Actions;

namespace POST.Stores
{
    public class DataFeedStatusStore : Redux.Store<DataFeedStatus>
    {
        public DataFeedStatusStore() : base(Reduce, DataFeedStatus.Unconnected) { }

        private static DataFeedStatus Reduce(DataFeedStatus state, IAction action)
        {
            switch (action)
            {
                case SetStatus a:
                    return a.Status;

                default:
                    throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(DataFeedStatusStore)}.");
            }
        }

        /// <summary>
        /// Returns whatever Dispatch returns for the new SetStatus action.
        /// </summary>
        public IAction SetStatus(DataFeedStatus status) => Dispatch(new SetStatus(status));

        internal static class Actions
        {
            public class SetStatus : IAction
            {
                public DataFeedStatus Status { get; }

                public SetStatus(DataFeedStatus status) => Status = status;
            }
        }
    }
}
