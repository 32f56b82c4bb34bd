using System;
using System.Collections.Generic;
using POST.DataSources;
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using Xamarin.Forms;

namespace POST.Views.StockViews
{
    /// <summary>
    /// A stock tab's own feed client: on every connect it sends the requests for the current stock,
    /// and it hands on each message (on the main thread, as the client reads there).
    /// </summary>
    static class StockViewClient
    {
        public static DataFeedClient Create(Func<IEnumerable<DataFeedRequestBase>> requests, Action<DataFeedMessageBase> received)
        {
            var client = new DataFeedClient();
            client.Connected += async sender =>
            {
                foreach (var request in requests())
                    await sender.SendAsync(request);
            };
            client.DataReceived += (sender, arg) => received(arg.Message);
            Device.BeginInvokeOnMainThread(async () => await client.ConnectAsync());
            return client;
        }
    }
}
