/*
 * Loads Uri, passed through ServerAddress.Rewrite, into a web view each time the page appears; Uri
 * must be set before that.
 */
using POST.DataSources;
using Xamarin.Forms;

namespace POST.Pages.NewsPages
{
    /// <summary>
    /// An internal research document, shown from its address.
    /// </summary>
    public class InternalNewsPage : ContentPage
    {
        readonly WebView webView = new WebView();

        public string Uri { get; set; }

        public InternalNewsPage()
        {
            Content = webView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            webView.Source = ServerAddress.Rewrite(Uri);
        }
    }
}
