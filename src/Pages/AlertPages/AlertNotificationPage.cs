namespace POST.Pages.AlertPages
{
    /// <summary>
    /// The user's alerts whose price the market has met.
    /// </summary>
    public class AlertNotificationPage : StockAlertPage
    {
        public AlertNotificationPage() : base(true) { }
    }
}
