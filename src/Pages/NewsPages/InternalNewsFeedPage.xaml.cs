/*
 * Shows the internal news feed for one category, keeps the list in step with a shared store, and
 * gates buy and sell navigation on a broker account being set. OnAppearing subscribes to
 * Store.InternalNewsFeed and copies the current category's items into NewsFeed, which backs the
 * list view. It then fetches the feed and writes it back into the store, so new items reach the
 * list only through that subscription. OnDisappearing cancels any running fetch and disposes the
 * subscriptions, which keeps each appearance to a single live subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

using POST.Dialogs;
using POST.Models.Collections;
using POST.DataSources;
using POST.DataSources.ApiResponses;

using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Pages.NewsPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InternalNewsFeedPage : ContentPage
    {
        /// <summary>
        /// Holds the subscriptions made in OnAppearing. OnDisappearing disposes and empties it, so
        /// repeated appearances do not stack handlers.
        /// </summary>
        readonly ICollection<IDisposable> _observers = new List<IDisposable>();
        /// <summary>
        /// Covers the fetch in flight. It is replaced on each appearance and set to null when the
        /// page disappears.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Unless set, the page shows TordalixNews.
        /// </summary>
        public static BindableProperty NewsCategoryProperty = BindableProperty.Create(nameof(NewsCategory), typeof(InternalNewsCategory), typeof(InternalNewsFeedPage), InternalNewsCategory.TordalixNews, BindingMode.OneWay);
        public InternalNewsCategory NewsCategory
        {
            get => (InternalNewsCategory)GetValue(NewsCategoryProperty);
            set => SetValue(NewsCategoryProperty, value);
        }

        public ObservableSet<int, InternalNews> NewsFeed { get; }

        public InternalNewsFeedPage()
        {
            InitializeComponent();

            NewsFeed = new ObservableSet<int, InternalNews>();
            NewsFeedListView.ItemsSource = NewsFeed;

        }

        public ObservableCollection<string> Items { get; set; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The projection yields null when the store has no entry for the category.
            // DistinctUntilChanged then drops emissions equal to the previous one under the
            // default comparer.
            _observers.Add(
              Store.InternalNewsFeed
                .Select(newsFeedByCategory =>
                    newsFeedByCategory.TryGetValue(NewsCategory, out var items) ? items : null)
                .DistinctUntilChanged()
                .Subscribe(newsFeed =>
                {
                    // Null means the category has no entry yet, so the list is emptied rather than
                    // left showing stale items.
                    if (newsFeed != null)
                        NewsFeed.SetItems(newsFeed.ToList());
                    else
                        NewsFeed.Clear();
                })
            );

            // Stops a fetch from an earlier appearance that may still be running before the new
            // one starts.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();

            // The result is not read here; the store update inside triggers the subscription
            // above.
            await LoadNewsFeedAsync(cancellationTokenSource.Token);
        }

        protected override void OnDisappearing()
        {
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = null;

            foreach (var observer in _observers)
                observer.Dispose();
            _observers.Clear();

            base.OnDisappearing();
        }

        async Task LoadNewsFeedAsync(CancellationToken cancellationToken)
        {
            // Any failure, including cancellation, is swallowed. The store keeps its previous feed
            // and the list stays unchanged.
            try
            {
                var newsFeed = await NewsClient.Default.GetInternalNewsFeedAsync(NewsCategory, cancellationToken);
                Store.InternalNewsFeed.UpdateNewsFeed(NewsCategory, newsFeed);
            }
            catch { }
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is InternalNews item)
            {
                InternalNewsPage detailNews = new InternalNewsPage();

                // The address is the item's file name appended to a fixed base with no separator
                // added.
                detailNews.Uri = "http://docs.example:8080" + item.FileName;
                detailNews.Title = item.Title;
                await MainPage.NavigationPage.PushAsync(detailNews);
            }

            // Clears the selection after every tap, even when the tapped item is not an
            // InternalNews.
            if (sender is ListView listView)
                listView.SelectedItem = null;
        }

        async void BuyButton_Clicked(object sender, EventArgs e)
        {
            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
            {
                var dialog = new TradingAccountSelector();
                await PopupNavigation.Instance.PushAsync(dialog);
            }

            // The state is read again after the selector popup, so the handler goes on only if an
            // account is now set.
            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
                return;

            // The page stays disabled while the search page is pushed, so repeated taps cannot
            // push several pages.
            IsEnabled = false;

            StockSearchPage stockSearchPage = new StockSearchPage("BuyButton");

            await MainPage.NavigationPage.PushAsync(stockSearchPage);

            IsEnabled = true;
        }

        /// <summary>
        /// Same flow as BuyButton_Clicked; only the string passed to StockSearchPage differs.
        /// </summary>
        async void SellButton_Clicked(object sender, EventArgs e)
        {
            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
            {
                var dialog = new TradingAccountSelector();
                await PopupNavigation.Instance.PushAsync(dialog);
            }

            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
                return;

            IsEnabled = false;

            StockSearchPage stockSearchPage = new StockSearchPage("SellButton");
            await MainPage.NavigationPage.PushAsync(stockSearchPage);

            IsEnabled = true;
        }
    }
}
