using POST.Dialogs;
using POST.Pages.PortfolioPages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "Portfolio & Account" page: the chosen account's overview and fund withdrawal, and tax reports.
    /// </summary>
    public class PortfolioPage : TabbedPage
    {
        public PortfolioPage()
        {
            Title = "Portfolio & Account";
            Children.Add(new PortfolioOverviewPage { Title = "Overview" });
            Children.Add(new FundWithdrawalPage { Title = "Fund Withdrawal" });
            Children.Add(new TaxReportPage { Title = "Tax Report" });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The overview and withdrawal are the chosen account's; its choice loads them.
            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
                PopupNavigation.Instance.PushAsync(new TradingAccountSelector());
        }
    }
}
