/*
 * Holds the external news list. UpdateNewsFeed replaces it with a copy of the given collection.
 * SetContent swaps one snippet for the full ExternalNews item with the same MessageNo and keeps
 * the other items in order. Any other action throws.
 */
using POST.DataSources.ApiResponses;
using System;
using System.Collections.Generic;
using System.Linq;
using Redux;
using static POST.Stores.ExternalNewsFeedStore.Actions;

namespace POST.Stores
{
    public class ExternalNewsFeedStore : Redux.Store<IReadOnlyList<ExternalNewsSnippet>>
    {
        public ExternalNewsFeedStore() : base(Reduce, new List<ExternalNewsSnippet>()) { }

        private static IReadOnlyList<ExternalNewsSnippet> Reduce(IReadOnlyList<ExternalNewsSnippet> state, IAction action)
        {
            switch (action)
            {
                case UpdateNewsFeed a:
                    return a.NewsFeed.ToList();

                case SetContent a:
                    // A linear scan; only the first matching MessageNo is replaced.
                    for (int i = 0; i < state.Count; i++)
                    {
                        if (state[i].MessageNo == a.ExternalNews.MessageNo)
                        {
                            // For list [A, B, C] with a match at index 1, the result is [A, news,
                            // C]. Union also drops repeated items under default equality, so the
                            // result can be shorter than the input.
                            return state.Take(i).Union(new List<ExternalNews>() { a.ExternalNews}).Union(state.Skip(i + 1)).ToList();
                        }
                    }

                    // With no match, the same list is returned unchanged.
                    return state;

                default:
                    throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(ExternalNewsFeedStore)}.");
            }
        }

        public IAction UpdateNewsFeed(ICollection<ExternalNewsSnippet> newsFeed) => Dispatch(new UpdateNewsFeed(newsFeed));

        public IAction SetContent(ExternalNews news) => Dispatch(new SetContent(news));

        internal static class Actions
        {
            public class UpdateNewsFeed : IAction
            {
                public ICollection<ExternalNewsSnippet> NewsFeed { get; }

                public UpdateNewsFeed(ICollection<ExternalNewsSnippet> newsFeed)
                {
                    NewsFeed = newsFeed ?? throw new ArgumentNullException(nameof(newsFeed));
                }
            }

            public class SetContent : IAction
            {
                public ExternalNews ExternalNews { get; }

                public SetContent(ExternalNews externalNews)
                {
                    ExternalNews = externalNews ?? throw new ArgumentNullException(nameof(externalNews));
                }
            }
        }
    }
}
