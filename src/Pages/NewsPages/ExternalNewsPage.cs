/*
 * Fetches one external news item by MessageNo each time the page appears and shows its content, so
 * MessageNo must be set before the page is shown.
 */
using POST.DataSources;
using System.Threading;
using Xamarin.Forms;

namespace POST.Pages.NewsPages
{
    /// <summary>
    /// An external news item's full text, fetched by its MessageNo.
    /// </summary>
    public class ExternalNewsPage : ContentPage
    {
        readonly Label lblContent = new Label { TextColor = (Color)Application.Current.Resources["FieldValueDefaultColor"] };

        public int MessageNo { get; set; }

        public ExternalNewsPage()
        {
            BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"];
            Content = new ScrollView { Content = new StackLayout { Padding = 15, Children = { lblContent } } };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            var news = await NewsClient.Default.GetExternalNewsAsync(MessageNo, CancellationToken.None);
            // A null item or null content shows the fallback text instead.
            lblContent.Text = news?.Content ?? "The news can not be loaded.";
        }
    }
}
