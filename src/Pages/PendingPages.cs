namespace POST.Pages
{
    // AlertsPage comes in with issue 12: this empty part lets MainPage build until then.
    public partial class AlertsPage : Xamarin.Forms.TabbedPage { }
}
