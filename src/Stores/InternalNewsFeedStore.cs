/*
 * Holds the latest news list for each internal news category, in a store whose state is a
 * read-only dictionary from category to list. UpdateNewsFeed wraps a category and a collection in
 * an action and dispatches it. The reducer copies the collection into a list and stores it under
 * that category through CloneThenSet.
 */
using Redux;
using POST.DataSources;
using POST.DataSources.ApiResponses;
using POST.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace POST.Stores
{
    public class InternalNewsFeedStore : Store<IReadOnlyDictionary<InternalNewsCategory, IReadOnlyList<InternalNews>>>
    {
        public InternalNewsFeedStore()
            : base(Reduce, new Dictionary<InternalNewsCategory, IReadOnlyList<InternalNews>>())
        {
        }

        static IReadOnlyDictionary<InternalNewsCategory, IReadOnlyList<InternalNews>> Reduce(
            IReadOnlyDictionary<InternalNewsCategory, IReadOnlyList<InternalNews>> state,
            IAction action)
        {
            // Any action other than UpdateNewsFeed falls through to the exception below, so this
            // store accepts only its own action.
            switch (action)
            {
                case Actions.UpdateNewsFeed a:
                    // ToList copies the incoming collection when the action is reduced, so later
                    // changes the caller makes to that collection don't reach the stored feed.
                    return state.CloneThenSet(a.NewsCategory, a.NewsFeed.ToList());

            }

            throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(InternalNewsFeedStore)}.");
        }

        public IAction UpdateNewsFeed(InternalNewsCategory newsCategory, ICollection<InternalNews> newsFeed) =>
            Dispatch(new Actions.UpdateNewsFeed(newsCategory, newsFeed));

        static class Actions
        {
            public class UpdateNewsFeed : IAction
            {
                public InternalNewsCategory NewsCategory { get; }
                public ICollection<InternalNews> NewsFeed { get; }

                public UpdateNewsFeed(InternalNewsCategory newsCategory, ICollection<InternalNews> newsFeed)
                {
                    NewsCategory = newsCategory;
                    // A null feed is rejected when the action is built, before dispatch, so the
                    // reducer's ToList never receives null.
                    NewsFeed = newsFeed ?? throw new ArgumentNullException(nameof(newsFeed));
                }
            }
        }
    }
}
