/*
 * A list cell that shows either an ExternalNews item or an ExternalNewsSnippet and lets the user
 * save, unsave and share it. The save labels are set from the bound item's Saved flag when the
 * cell appears and again after each toggle. Sharing a snippet first fetches the full item through
 * NewsClient and passes it to the saved-news store before opening the share dialog.
 */
using POST.DataSources;
using POST.DataSources.ApiResponses;
using POST.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalNewsCell : ViewCell
    {
        public ExternalNewsCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            UpdateSaveButton();
        }

        private void UpdateSaveButton()
        {
            if (BindingContext is ExternalNews news)
            {
                // The inner assignment sets the saved label from Saved and yields that value, so
                // exactly one label is visible; for any other binding context both labels stay as
                // they are.
                SaveButtonLabel.IsVisible = !(SavedButtonLabel.IsVisible = news.Saved);
            }
            else if (BindingContext is ExternalNewsSnippet snippet)
            {
                SaveButtonLabel.IsVisible = !(SavedButtonLabel.IsVisible = snippet.Saved);
            }
        }

        private void SaveButton_Clicked(object sender, System.EventArgs e)
        {
            if (BindingContext is ExternalNews news)
            {
                if (news.Saved)
                {
                    Store.SavedNewsCollection.RemoveNews(news);
                }
                else
                {
                    Store.SavedNewsCollection.AddNews(news);
                }

                // The labels are re-read from Saved after the store call, so they show whatever
                // state the store left.
                UpdateSaveButton();
            }
            else if (BindingContext is ExternalNewsSnippet snippet)
            {
                if (snippet.Saved)
                {
                    Store.SavedNewsCollection.RemoveNews(snippet);
                }
                else
                {
                    Store.SavedNewsCollection.AddNews(snippet);
                }

                UpdateSaveButton();
            }
        }

        private async void ShareButton_Clicked(object sender, System.EventArgs e)
        {
            if (BindingContext is ExternalNews news)
            {
                await DependencyService.Get<IShareDialog>().ShowAsync(news.Title, news.Content);
            }
            else if (BindingContext is ExternalNewsSnippet snippet)
            {
                // Any failure while fetching, storing or sharing is swallowed, and the click then
                // has no visible effect.
                try
                {
                    // CancellationToken.None means the request cannot be cancelled from this cell.
                    var detail = await NewsClient.Default.GetExternalNewsAsync(snippet.MessageNo, System.Threading.CancellationToken.None);

                    Store.SavedNewsCollection.SetContent(detail);

                    await DependencyService.Get<IShareDialog>().ShowAsync(detail.Title, detail.Content);
                }
                catch { }
            }
        }
    }
}
