/*
 * Sets up the app by registering the Syncfusion license, loading XAML, and starting a timer that
 * forces a generation-0 garbage collection every 30 seconds. It then shows the login page and
 * starts the data feed client. The client is stopped on sleep and in the finalizer, and restarted
 * on resume.
 */
using POST.Pages;
using Syncfusion.Licensing;
using System;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace POST
{
	public partial class App : Application
	{
		Timer _timerGCCollect;

		public App ()
        {
			SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

			InitializeComponent();
            OxyPlot.Xamarin.Forms.Platform.Android.PlotViewRenderer.Init();

			_timerGCCollect = new Timer();
			_timerGCCollect.Interval = 30000;
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so the collection runs
			// off the UI thread.
			_timerGCCollect.Elapsed += delegate { GC.Collect(0); };
			_timerGCCollect.Enabled = true;
			_timerGCCollect.Start();


			MainPage = new LoginPage(false);

			DataSources.DataFeedClient.StateManager.Current.StartClient();
		}
		~App()
		{
			DataSources.DataFeedClient.StateManager.Current.StopClient();

			// The timer is only stopped and disposed if it is still enabled.
			if (_timerGCCollect != null && _timerGCCollect.Enabled)
			{
				_timerGCCollect.Enabled = false;
				_timerGCCollect.Stop();
				_timerGCCollect.Dispose();
			}
		}
		

		protected override void OnStart ()
		{
			// Handle when your app starts
		}

		protected override void OnSleep ()
		{
			DataSources.DataFeedClient.StateManager.Current.StopClient();
		}

		protected override void OnResume ()
		{
			DataSources.DataFeedClient.StateManager.Current.StartClient();
		}

		public void GotoAlertPage()
		{
			// Nothing happens while the root page is the LoginPage or any type other than
			// MainPage.
			if (Application.Current.MainPage is MainPage pageMain)
			{
				pageMain.GotoAlertPage();
			}
		}

		public void GotoTradeDonePage()
		{
			if (Application.Current.MainPage is MainPage pageMain)
			{
				pageMain.GotoTradeDonePage();
			}
		}
	}
}
