/*
 * Shows the saved news collection in a list that mirrors a store stream while the page is visible,
 * and opens a detail page for the tapped item. OnAppearing subscribes to Store.SavedNewsCollection
 * and OnDisappearing disposes every stored subscription, so updates reach the page only while it
 * is shown. The buy and sell buttons require a broker account in the session, offering a selector
 * popup when none is set, before opening stock search.
 */
using POST.DataSources.ApiResponses;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Pages.NewsPages
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using Models;
    using Models.Collections;
    using Rg.Plugins.Popup.Services;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SavedNewsCollectionPage : ContentPage
    {
        /// <summary>
        /// The constructor binds this to the list as its items source once; updates replace its
        /// contents, not the instance, so the binding stays valid.
        /// </summary>
        public ObservableSet<int, IUniqueIndexable<int>> NewsFeed { get; }
        private readonly ICollection<IDisposable> _observers = new List<IDisposable>();

        public SavedNewsCollectionPage()
        {
            InitializeComponent();

            this.NewsFeed = new ObservableSet<int, IUniqueIndexable<int>>();
            this.NewsFeedListView.ItemsSource = this.NewsFeed;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // DistinctUntilChanged skips an emission equal to the previous one; a null emission
            // empties the list, and OfType drops items that are not IUniqueIndexable<int>.
            _observers.Add(Store.SavedNewsCollection.DistinctUntilChanged().Subscribe(newsFeed =>
            {
                if (newsFeed != null)
                    this.NewsFeed.SetItems(newsFeed.OfType<IUniqueIndexable<int>>().ToList());
                else
                    this.NewsFeed.Clear();
            }));
        }

        protected override void OnDisappearing()
        {
            // Clearing after disposal keeps a later OnDisappearing from disposing the same
            // subscriptions again.
            foreach (var observer in _observers) observer.Dispose();
            _observers.Clear();
            base.OnDisappearing();
        }

        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Snippets and full external news open the same page by message number; internal news
            // opens a page whose URL is FileName appended to a fixed host.
            if (e.Item is ExternalNewsSnippet externalNewsSnippet)
            {
                ExternalNewsPage externalNewsView = new ExternalNewsPage
                {
                    MessageNo = externalNewsSnippet.MessageNo,
                    Title = externalNewsSnippet.Title
                };

                await MainPage.NavigationPage.PushAsync(externalNewsView);
            }
            else if (e.Item is ExternalNews externalNews)
            {
                ExternalNewsPage externalNewsView = new ExternalNewsPage
                {
                    MessageNo = externalNews.MessageNo,
                    Title = externalNews.Title
                };

                await MainPage.NavigationPage.PushAsync(externalNewsView);
            }
            else if (e.Item is InternalNews internalNews)
            {
                InternalNewsPage internalNewsView = new InternalNewsPage
                {
                    Uri = $"http://files.example:8080{internalNews.FileName}",
                    Title = internalNews.Title
                };

                await MainPage.NavigationPage.PushAsync(internalNewsView);
            }

            // Runs for every tap, including unmatched item types, so the same item can be tapped
            // again.
            var listView = sender as ListView;
            if (listView != null)
                listView.SelectedItem = null;
        }

        private async void BuyButton_Clicked(object sender, System.EventArgs e)
        {
            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
            {
                await PopupNavigation.Instance.PushAsync(new POST.Dialogs.TradingAccountSelector());
            }

            // Checked again after the popup push; if the account is still unset, nothing opens.
            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
                return;

            // Disabled during navigation so repeated taps cannot push several search pages.
            this.IsEnabled = false;

            var stockSearchPage = new StockSearchPage("BuyButton");
            await MainPage.NavigationPage.PushAsync(stockSearchPage);

            this.IsEnabled = true;
        }

        /// <summary>
        /// Same flow as BuyButton_Clicked, differing only in the "SellButton" argument passed to
        /// StockSearchPage.
        /// </summary>
        private async void SellButton_Clicked(object sender, System.EventArgs e)
        {
            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
            {
                await PopupNavigation.Instance.PushAsync(new POST.Dialogs.TradingAccountSelector());
            }

            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
                return;

            this.IsEnabled = false;

            var stockSearchPage = new StockSearchPage("SellButton");
            await MainPage.NavigationPage.PushAsync(stockSearchPage);

            this.IsEnabled = true;
        }
    }
}
