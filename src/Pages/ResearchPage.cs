/*
 * Builds the news tabs: one tab per value of InternalNewsCategory, then a market-news tab backed
 * by a local set, then the saved-news tab. While the page is shown, a subscription copies each
 * feed published by Store.ExternalNewsFeed into that set. Each appearance also fetches a fresh
 * snapshot and hands it to the store, which publishes it back through that same subscription.
 */
using POST.DataSources;
using POST.DataSources.ApiResponses;
using POST.Models.Collections;
using POST.Pages.NewsPages;
using POST.ViewCells;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "News & Research" page: a feed per internal news category, the external news
    /// feed (through Store.ExternalNewsFeed) and the saved news.
    /// </summary>
    public class ResearchPage : TabbedPage
    {
        /// <summary>
        /// Bound to the market-news list; refilled whole through SetItems on each published feed.
        /// </summary>
        readonly ObservableSet<int, ExternalNewsSnippet> externalNewsFeed = new ObservableSet<int, ExternalNewsSnippet>();
        /// <summary>
        /// Live only between OnAppearing and OnDisappearing.
        /// </summary>
        IDisposable _observer;

        public ResearchPage()
        {
            Title = "News & Research";
            // Tab titles put a space before each capital that is not at a word start, so a value
            // named TopStories becomes "Top Stories" without a leading space.
            foreach (InternalNewsCategory category in Enum.GetValues(typeof(InternalNewsCategory)))
                Children.Add(new InternalNewsFeedPage { NewsCategory = category, Title = Regex.Replace(category.ToString(), "\\B[A-Z]", " $0") });

            var background = (Color)Application.Current.Resources["PageBackgroundColor"];
            var listView = new ListView { ItemsSource = externalNewsFeed, ItemTemplate = new DataTemplate(typeof(ExternalNewsCell)), HasUnevenRows = true, BackgroundColor = background, SeparatorColor = background };
            listView.ItemTapped += async (sender, e) =>
            {
                // Clearing the selection lets the same row be tapped again.
                listView.SelectedItem = null;
                var news = (ExternalNewsSnippet)e.Item;
                await MainPage.NavigationPage.PushAsync(new ExternalNewsPage { MessageNo = news.MessageNo, Title = news.Title });
            };
            Children.Add(new ContentPage { Title = "Market News", BackgroundColor = background, Content = listView });
            Children.Add(new SavedNewsCollectionPage());
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Any earlier subscription is disposed first, so repeated appearances do not stack
            // handlers.
            _observer?.Dispose();
            _observer = Store.ExternalNewsFeed.Subscribe(newsFeed => externalNewsFeed.SetItems(newsFeed.ToList()));
            // A failed fetch is ignored, and the list keeps whatever the store last published.
            try { Store.ExternalNewsFeed.UpdateNewsFeed(await NewsClient.Default.GetExternalNewsSnippetsAsync(CancellationToken.None)); }
            catch { }
        }

        protected override void OnDisappearing()
        {
            // Nulled after disposal so the next OnAppearing has nothing stale to dispose.
            _observer?.Dispose();
            _observer = null;
            base.OnDisappearing();
        }
    }
}
