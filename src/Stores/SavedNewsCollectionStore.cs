/*
 * Keeps the saved news list in a Redux store whose starting state is read from
 * AppSettings.SavedNewsCollection. Each reducer branch that changes the list writes the new list
 * back to AppSettings before returning it, so the setting and the store state hold the same list.
 * The list is typed as plain objects. The action constructors admit only InternalNews,
 * ExternalNews and ExternalNewsSnippet, so only those types enter through the public methods. A
 * saved snippet can later be swapped for its full ExternalNews by matching Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using POST.DataSources.ApiResponses;
using POST.Extensions;
using POST.Models;
using Redux;
using Xamarin.Forms.Internals;

// ReSharper disable once CheckNamespace
namespace POST.Stores
{
    public class SavedNewsCollectionStore : Store<IReadOnlyList<object>>
    {
        public SavedNewsCollectionStore() : base(Reduce, AppSettings.SavedNewsCollection)
        {
        }

        private static IReadOnlyList<object> Reduce(IReadOnlyList<object> state, IAction action)
        {
            switch (action)
            {
                case Actions.AddNews addNews:
                    // An item that Contains already finds leaves both the state and the setting
                    // untouched, and the same list reference is returned.
                    if (state.Contains(addNews.News))
                        return state;

                    var stateWithNews = state.CloneThenAdd(addNews.News);
                    AppSettings.SavedNewsCollection = stateWithNews;
                    return stateWithNews;
                case Actions.SetContent setContent:
                {
                    // Looks for a saved snippet whose Id equals the full article's Id. Only
                    // ExternalNewsSnippet entries are tested, so an InternalNews or ExternalNews
                    // with that Id is never replaced here.
                    var externalNew = state.FirstOrDefault(news =>
                        news is ExternalNewsSnippet externalNews && externalNews.Id == setContent.News.Id) as ExternalNewsSnippet;
                    if (externalNew != null)
                    {
                        var index = state.IndexOf(externalNew);
                        if (index != -1)
                        {
                            // The full article takes the snippet's position, so the saved order is
                            // kept. For example, a snippet at index 2 becomes the ExternalNews at
                            // index 2.
                            var stateWithContent = state.CloneThenSet(index, setContent.News);
                            AppSettings.SavedNewsCollection = stateWithContent;
                            return stateWithContent;
                        }
                    }

                    // When no snippet matches, the state is returned unchanged and nothing is
                    // written to AppSettings.
                    return state;
                }
                case Actions.RemoveNews removeNews:
                    // Removal writes the result of CloneThenRemove to AppSettings even when the
                    // item was not in the list.
                    var stateWithoutNews = state.CloneThenRemove(removeNews.News);
                    AppSettings.SavedNewsCollection = stateWithoutNews;
                    return stateWithoutNews;
                default:
                    throw new NotImplementedException($"Action {action.GetType()} is not supported in {nameof(SavedNewsCollectionStore)}.");
            }
        }

        private static class Actions
        {
            public class AddNews : IAction
            {
                public AddNews(IUniqueIndexable<int> news)
                {
                    // Any other IUniqueIndexable<int> implementation is rejected with
                    // ArgumentException. A null argument matches none of the type patterns, so it
                    // falls to the default case and is rejected the same way.
                    switch (news)
                    {
                        case InternalNews _:
                        case ExternalNews _:
                        case ExternalNewsSnippet _:
                            News = news;
                            break;
                        default:
                            throw new ArgumentException("Unrecognized News Type", nameof(news));
                    }
                }

                public IUniqueIndexable<int> News { get; }
            }

            public class SetContent : IAction
            {
                public SetContent(ExternalNews news)
                {
                    // Null is refused up front, because the reducer reads News.Id to find the
                    // snippet to replace.
                    if (news == null) throw new ArgumentNullException(nameof(news));
                    News = news;
                }

                public ExternalNews News { get; }
            }

            public class RemoveNews : IAction
            {
                public RemoveNews(IUniqueIndexable<int> news)
                {
                    switch (news)
                    {
                        case InternalNews _:
                        case ExternalNews _:
                        case ExternalNewsSnippet _:
                            News = news;
                            break;
                        default:
                            throw new ArgumentException("Unrecognized News Type", nameof(news));
                    }
                }

                public IUniqueIndexable<int> News { get; }
            }
        }

        /// <summary>
        /// The typed overloads limit callers at compile time to the three accepted news types, and
        /// the action constructor checks the type again at run time.
        /// </summary>
        public IAction AddNews(InternalNews news)
        {
            return Dispatch(new Actions.AddNews(news));
        }

        public IAction AddNews(ExternalNews news)
        {
            return Dispatch(new Actions.AddNews(news));
        }

        public IAction AddNews(ExternalNewsSnippet news)
        {
            return Dispatch(new Actions.AddNews(news));
        }

        public IAction SetContent(ExternalNews news)
        {
            return Dispatch(new Actions.SetContent(news));
        }

        public IAction RemoveNews(InternalNews news)
        {
            return Dispatch(new Actions.RemoveNews(news));
        }

        public IAction RemoveNews(ExternalNews news)
        {
            return Dispatch(new Actions.RemoveNews(news));
        }

        public IAction RemoveNews(ExternalNewsSnippet news)
        {
            return Dispatch(new Actions.RemoveNews(news));
        }
    }
} 
