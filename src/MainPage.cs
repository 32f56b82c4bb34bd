using POST.DataSources;
using POST.Pages;
using POST.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using MenuItem = POST.Models.MenuItem;

namespace POST
{
	/// <summary>
	/// The signed-in app: SidebarMenu as the flyout, and the chosen page in NavigationPage, which
	/// the pages push onto.
	/// </summary>
	public class MainPage : FlyoutPage
	{
		public static NavigationPage NavigationPage { get; private set; }

		public MainPage()
		{
			var sidebarMenu = new SidebarMenu();
			sidebarMenu.ListView.ItemTapped += async (sender, e) => await OpenAsync((MenuItem)e.Item);
			Flyout = sidebarMenu;
			Show(new RunningTradePage());
		}

		void Show(Page page)
		{
			Detail = NavigationPage = new NavigationPage(page);
			IsPresented = false;
		}

		async Task OpenAsync(MenuItem item)
		{
			if (item.TargetType == typeof(MenuItem.LogoutMenu))
			{
				try { await AthenaClient.Current.LogoutAsync(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token); }
				catch { }
				ShowLogin();
			}
			else if (item.TargetType == typeof(IShareDialog))
			{
				IsPresented = false;
				await DependencyService.Get<IShareDialog>().ShowAsync(item.Title, "Trade stocks on the go with POST.");
			}
			else
			{
				Show((Page)Activator.CreateInstance(item.TargetType));
			}
		}

		/// <summary>
		/// Ends the signed-in state (logout, or a session the server has ended) and shows the login page.
		/// </summary>
		public static void ShowLogin()
		{
			Store.AthenaSession.Logout();
			Store.TradingAccounts.Clear();
			Store.PinLoginForm.Clear();
			Application.Current.MainPage = new LoginPage(true);
		}

		public void GotoAlertPage()
		{
			var alertsPage = new AlertsPage();
			Show(alertsPage);
			alertsPage.GotoAlertNotificationPage();
		}

		public void GotoTradeDonePage()
		{
			var ordersPage = new OrdersPage();
			Show(ordersPage);
			ordersPage.GotoTradeDonePage();
		}
	}
}
