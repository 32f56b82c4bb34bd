using POST.ModelViews;
using Syncfusion.Licensing;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using POST.CommonSrc;
using POST.Models;
using Redux;
using POST.Views.MenuViews;
using POST.Views.StockInfoViews;
using POST.Util;
using Plugin.Settings;

using Xamarin.Forms;
using SelravioSyariahTablet.CommonSrc;

namespace POST.Views.MarketViews
{
    public partial class MarketMoversView : ContentView, IContentView

    {

        RootPage rootPage;
        MainPage mainPage;
        public MarketMoversView()
        {
            InitializeComponent();
            // This assumes the app's main page is a TabbedPagePOST whose first child is a
            // MainPage; any other layout fails with a cast error here.
            rootPage = ((MainPage)((TabbedPagePOST)App.Current.MainPage).Children[0]).rootPage;
            mainPage = (MainPage)((TabbedPagePOST)App.Current.MainPage).Children[0];

            grdMarketMover.BackgroundColor = AppDelegate.BackgroundColor;
            if (DataViewModel.marketMoversView != null)
            {
                imgNeverShowAgain.Source = DataViewModel.marketMoversView.CheckNeverShowAgain;
            }
            SfSimpleGridViewStyle = new StockGridView.SfSimpleGridViewStyle();
            GenerateGridMarketmover(DataViewModel.marketMoversView);
        }

        public async void GetMarket()
        {
            // A previous request that ended in StateFlow.Error blocks new fetches here; only the
            // alert is shown and Status stays Error.
            if (GlobalVar.Status == StateFlow.Error)
            {
                await rootPage.DisplayAlert("Notification", rootPage.informationMessage, "Ok");
            }
            else
            {
                GlobalVar.StateViewMarket = StateMarket.MarketMovers;
                GlobalVar.Status = StateFlow.Loading;
                // FeedMarket fills GlobalVar.HistoryMarket, which every branch below reads, so the
                // result is shared global state rather than a return value.
                await GlobalVar.post.FeedMarket(GlobalVar.CurrPort.ClientID, GlobalVar.MarketMoverCategories);
                if (GlobalVar.HistoryMarket.ResultCode == Models.CommonSrc.ErrorType.Success)
                {
                    // An empty or null data list leaves the previous rows and grid data untouched
                    // instead of clearing them.
                    if (GlobalVar.HistoryMarket.marketmovers.data?.Count > 0)
                    {
                        if (GlobalVar.listOfMarketMovers.Count > 0)
                            GlobalVar.listOfMarketMovers?.Clear();

                        for (int n = 0; n < GlobalVar.HistoryMarket.marketmovers.data.Count; n++)
                        {

                            MarketMovers mm = new MarketMovers();
                            mm.Change = GlobalVar.HistoryMarket.marketmovers.data[n].Change;
                            mm.High = GlobalVar.HistoryMarket.marketmovers.data[n].High;
                            mm.Last = GlobalVar.HistoryMarket.marketmovers.data[n].Last;
                            mm.Low = GlobalVar.HistoryMarket.marketmovers.data[n].Low;
                            mm.Max_Bid = GlobalVar.HistoryMarket.marketmovers.data[n].Max_Bid;
                            mm.Min_Ask = GlobalVar.HistoryMarket.marketmovers.data[n].Min_Ask;
                            mm.Next_Queue_Finger_Info = GlobalVar.HistoryMarket.marketmovers.data[n].Next_Queue_Finger_Info;
                            mm.Open = GlobalVar.HistoryMarket.marketmovers.data[n].Open;
                            mm.PctChange = GlobalVar.HistoryMarket.marketmovers.data[n].PctChange;
                            mm.Prev = GlobalVar.HistoryMarket.marketmovers.data[n].Prev;
                            mm.Price = GlobalVar.HistoryMarket.marketmovers.data[n].Price;
                            mm.Publication_Date = GlobalVar.HistoryMarket.marketmovers.data[n].Publication_Date;
                            mm.Quote_Count = GlobalVar.HistoryMarket.marketmovers.data[n].Quote_Count;
                            mm.StockID = GlobalVar.HistoryMarket.marketmovers.data[n].StockID;
                            mm.Volume = GlobalVar.HistoryMarket.marketmovers.data[n].Volume;
                            GlobalVar.listOfMarketMovers.Add(mm);
                        }

                        SfSimpleGridViewStyle.RefreshSfSimpleGridView();
                        // The grid gets a fresh collection, so later changes to listOfMarketMovers
                        // do not show until the next fetch.
                        SfSimpleGridViewStyle.Data = new ObservableCollection<StockSimple>(GlobalVar.listOfMarketMovers.Select(items => new StockSimple(items)));

                    }
                }
                else if (GlobalVar.HistoryMarket.ResultCode == Models.CommonSrc.ErrorType.WebMethodError || GlobalVar.HistoryMarket.ResultCode == Models.CommonSrc.ErrorType.UnknownError)
                {
                    await mainPage.DisplayAlert("Notification", GlobalVar.HistoryMarket.ResultDescription, "Ok");
                }
                else if (GlobalVar.HistoryMarket.ResultCode == Models.CommonSrc.ErrorType.GpbInvalidSession)
                {
                    await rootPage.DisplayAlert("Notification", GlobalVar.HistoryMarket.ResultDescription, "Ok");
                    // SelectedItem is set to null first so that choosing the login item fires a
                    // selection change even if it was already selected.
                    rootPage.tvMenu.SelectedItem = null;
                    rootPage.tvMenu.SelectedItem = ((MenuItem)((MenuList)rootPage.tvMenu.ItemsSource).Where
                        (x => x.PageName == PageNamefromMenu.MenuLogin.ToString()).FirstOrDefault());
                }
                else
                {
                    await rootPage.DisplayAlert("Notification", GlobalVar.HistoryMarket.ResultDescription, "Ok");
                }

                // Status is set to Done on every non-error path, including failed results, so
                // later refreshes are not blocked.
                GlobalVar.Status = StateFlow.Done;

            }

        }

        private async void MarketMoversListView_Refreshing(object sender, EventArgs e)
        {
            await LoadMarktMover();
            // The spinner is cleared once LoadMarktMover returns, which can be before GetMarket
            // has finished, so it may stop before new rows appear.
            MarketMoversListView.IsRefreshing = false;
        }

        public async Task LoadMarktMover()
        {
            // GetMarket is async void and is not awaited, so the help overlay below starts while
            // the feed request is still running, and LoadMarktMover can return before the list is
            // filled.
            GetMarket();

            if (!CrossSettings.Current.Contains("FirstShowMarketMoversView"))
            {
                grdFrameStockSimple.IsVisible = true;
                imgTapToSeeDetailsSimple.IsVisible = true;
                // Only on first run, when the setting key is absent, this holds the overlay for
                // 9222 ms, which also delays clearing the pull-to-refresh spinner by that long.
                await Task.Delay(9222);
                if (grdFrameStockSimple.IsVisible)
                    grdFrameStockSimple.IsVisible = false;
                if (imgTapToSeeDetailsSimple.IsVisible)
                    imgTapToSeeDetailsSimple.IsVisible = false;

                // Writing the key after the delay means that if this view is dropped during the
                // wait, the hint shows again on the next load.
                CrossSettings.Current.AddOrUpdateValue("FirstShowMarketMoversView", true);
            }
        }


    }
}
