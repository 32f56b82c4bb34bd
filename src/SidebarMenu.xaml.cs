/*
 * Builds the app's sidebar page: a list of fixed menu entries, plus a banner showing the current
 * broker account and a logo that depends on the account type. On each appearance the page
 * subscribes to the store's session and trading-account streams to keep the banner and logo
 * current, and on disappearance it disposes those subscriptions. Tapping the banner opens the
 * trading-account selector popup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using POST.Models;
using POST.Pages;
using POST.Dialogs;
using POST.Pages.StockPages;
using POST.Services;
using MenuItem = POST.Models.MenuItem;

namespace POST
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SidebarMenu : ContentPage
	{
		public readonly ListView ListView;

		readonly SidebarMenuViewModel ViewModel;

		/// <summary>
		/// Holds the subscriptions made in OnAppearing so OnDisappearing can dispose them; each
		/// appearance adds two.
		/// </summary>
		readonly ICollection<IDisposable> _observers = new List<IDisposable>();

		public SidebarMenu()
		{
			InitializeComponent();

			ViewModel = new SidebarMenuViewModel();
			BindingContext = ViewModel;
			// Must run after InitializeComponent, which is what assigns the XAML-named
			// MenuItemsListView.
			ListView = MenuItemsListView;
			
			var tapGestureRecognizer = new TapGestureRecognizer
			{
				Command = new Command(
					async () => await PopupNavigation.Instance.PushAsync(new TradingAccountSelector()))
			};
			AccountGrid.GestureRecognizers.Add(tapGestureRecognizer);
		}

		void SetLogo()
		{
			// Only an explicit false picks the standard logo; any other value takes the syariah
			// branch.
			if (Store.TradingAccounts.IsSyariahAcc == false)
			{
				imgLogo.Source = ImageSource.FromFile("logo_post.png");
			}
			else 
			{
				imgLogo.Source = ImageSource.FromFile("logo_syariah.png"); 
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// First() would throw on an empty list, but the view model always supplies fifteen
			// items, so the first entry is selected.
			ListView.SelectedItem = ViewModel.MenuItems.First();
			_observers.Add(Store.AthenaSession
				.Subscribe(athenaSession =>
				{
					if (athenaSession?.BrokerAccountId != null)
					{
						// If GetState() returns null, the ?. skips the lookup and account is null,
						// so the banner falls back to the bare account id.
						var account = Store.TradingAccounts
							.GetState()
							?.FirstOrDefault(tradingAccount => tradingAccount.BrokerAccountId == athenaSession.BrokerAccountId);

						if (account != null)
						{
							AccountLabel.Text = $"{account.BrokerAccountId} ({account.CustomerType}) - {account.CustomerName}";
						}
						else
						{
							AccountLabel.Text = athenaSession.BrokerAccountId ?? "";
						}
						AccountLabel.TextColor = Color.White;
						AccountGrid.BackgroundColor = Color.FromRgb(102, 0, 0);
					}
                    else
                    {
						AccountLabel.Text =  "No Account Selected";
						// Alpha 204 of 255 is about 80% opacity for the text; the grid's alpha of
						// 17 is about 7%.
						AccountLabel.TextColor = Color.FromRgba(255, 255, 255, 204);
						AccountGrid.BackgroundColor = Color.FromRgba(255, 255, 255, 17);
                    }
				}));
			_observers.Add(Store.TradingAccounts.Subscribe(tradingAccounts =>
			{
				// The callback ignores its argument; SetLogo reads the store directly.
				SetLogo();
			}));
		}

		protected override void OnDisappearing()
		{
			foreach (var observer in _observers)
			{
				observer.Dispose();
			}
			// Clearing after disposal keeps the next OnAppearing from disposing stale
			// subscriptions twice.
			_observers.Clear();

			base.OnDisappearing();
		}

		class SidebarMenuViewModel
		{
			public ObservableCollection<MenuItem> MenuItems { get; }
			public SidebarMenuViewModel()
			{
				// Each entry's number matches its position; the last two carry types that are not
				// pages.
				MenuItems = new ObservableCollection<MenuItem>(new[]
				{
					new MenuItem(0, "\uf0c9", "Running Trade", typeof(RunningTradePage)),
                    new MenuItem(1, "\uf201", "Market", typeof(MarketPage)),
                    new MenuItem(2, "\uf080", "Stock", typeof(StockPage)),
                    new MenuItem(3, "\uf1fe", "Chart", typeof(TechnicalChartPage)),
                    new MenuItem(4, "\uf21b", "Accum & Dist", typeof(BrokerAccDistPage)),
                    new MenuItem(5, "\uF275", "Indices & Currencies", typeof(IndicesAndCurrenciesPage)),
                    new MenuItem(6, "\uF1EA", "News & Research", typeof(ResearchPage)),
                    new MenuItem(7, "\uF46C", "Orders", typeof(OrdersPage)),
                    new MenuItem(8, "\uF07C", "Portfolio & Account", typeof(PortfolioPage)),
					new MenuItem(9, "\uF0F3", "Alerts", typeof(AlertsPage)),
					new MenuItem(10, "\uF013", "Configuration", typeof(ConfigurationPage)),
					new MenuItem(11, "\uF059", "Help/Contact Us", typeof(HelpContactUs)),
					new MenuItem(12, "\uF064", "Tell a Friend", typeof(IShareDialog)),
					new MenuItem(13, "\uF05A", "About", typeof(AboutPage)),
					new MenuItem(14, "\uF2F5", "Logout", typeof(MenuItem.LogoutMenu))
				});
			}
		}
	}
}
