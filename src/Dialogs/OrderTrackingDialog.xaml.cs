/*
 * Shows a single order's details and a live list of tracking rows for its tracking code. The
 * constructor fills the labels, resets the shared tracking store for that code and binds the list
 * to the store's state. It then starts a data-feed client that subscribes on connect and passes
 * tracking messages into the store. The client stops when the dialog disappears.
 */
using POST.DataSources;
using POST.DataSources.AthenaMessages.Responses;
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderTrackingDialog
    {
        private class ClientState
        {
            public ClientState()
            {

            }
        }

        private readonly DataFeedClientStateManager<ClientState> _clientStateManager;

        /// <summary>
        /// The order, and the exchange's rows of its tracking code in Store.OrderTrackingStore (the order's
        /// own row highlighted), fed by this dialog's own data-feed connection while it is shown.
        /// </summary>
        public OrderTrackingDialog(Order order, long sharesPerLot)
        {
            InitializeComponent();
            lblTitle.Text = order.StockCode;
            // If the stock is not found by code and market type, the price label is left empty.
            lblPrice.Text = Store.StockById.GetState().TryGetValue(new Models.StockId(order.StockCode, order.MarketType), out var stock) ? $"{stock.LastOrPrevious:N0}" : "";
            lblBuySell.Text = order.Action.ToString().ToUpper();
            lblJsxId.Text = order.OrderId.ToString();
            lblPriceBuySell.Text = $"{order.Price:N0}";
            lblQueue.Text = $"{order.Queue:N0}";
            lblVol.Text = $"{order.Volume:N0}";
            lblStatus.Text = order.OrderStatus.ToString();

            // The store is reset for this code before the list binds to its state.
            Store.OrderTrackingStore.Clear(order.OrderTrackingCode, order.OrderId.ToString(), sharesPerLot);
            OrderTrackingListView.ItemsSource = Store.OrderTrackingStore.GetState();

            _clientStateManager = new DataFeedClientStateManager<ClientState>(new ClientState(), state =>
            {
                var client = new DataFeedClient();
                // This handler runs on every Connected event, so the subscription is sent again
                // after each reconnect.
                client.Connected += async sender => await sender.SendAsync(new SubscribeOrderTrackingRequest(order.OrderTrackingCode));
                client.DataReceived += (sender, arg) =>
                {
                    // Any other message type is ignored.
                    if (arg.Message is OrderTrackingMessage message)
                        Store.OrderTrackingStore.Dispatch(message);
                };
                // The factory returns the client before the connect runs, because the connect is
                // queued on the main thread.
                Device.BeginInvokeOnMainThread(async () => await client.ConnectAsync());
                return client;
            });
            _clientStateManager.StartClient();
        }

        protected override void OnDisappearing()
        {
            // Only the constructor starts the client, so showing the dialog again does not restart
            // the feed.
            _clientStateManager.StopClient();
            base.OnDisappearing();
        }
    }
}
