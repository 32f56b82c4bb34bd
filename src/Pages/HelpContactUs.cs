/*
 * Sends the trimmed feedback text together with the app version, platform, OS version, device
 * idiom, machine name and user id, then shows whatever string the server returns.
 */
using System;
using System.Threading;
using POST.DataSources;
using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "Help/Contact Us" page: feedback sent through FeedbackClient with the app's
    /// version and the device, and the server's answer shown.
    /// </summary>
    public class HelpContactUs : ContentPage
    {
        private readonly Editor editorFeedback = new Editor { Placeholder = "Your feedback", HeightRequest = 150 };
        private readonly Button btnSend = new Button { Text = "SEND" };
        private readonly Label lblMessage = new Label { HorizontalTextAlignment = TextAlignment.Center };

        public HelpContactUs()
        {
            Title = "Help/Contact Us";
            btnSend.Clicked += (sender, e) => Send();
            Content = new StackLayout
            {
                Padding = new Thickness(20),
                Children = { new Label { Text = "Questions, problems or ideas? Write to us." }, editorFeedback, btnSend, lblMessage }
            };
        }

        async void Send()
        {
            // Empty or whitespace-only text is refused before any request is made.
            if (string.IsNullOrWhiteSpace(editorFeedback.Text))
            {
                lblMessage.Text = "Please write your feedback.";
                return;
            }

            // The button stays disabled while the request runs, so a double tap sends only once;
            // the finally turns it back on after success or failure.
            btnSend.IsEnabled = false;
            try
            {
                // The call gives up after 30 seconds, and that timeout shows as the
                // unreachable-server message.
                lblMessage.Text = await FeedbackClient.Default.SendFeedbackAsync(editorFeedback.Text.Trim(), AboutPage.Version,
                    Device.RuntimePlatform, Environment.OSVersion.Version.ToString(), Device.Idiom.ToString(), Environment.MachineName,
                    Store.AthenaSession.GetState()?.UserId, null, new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);
            }
            catch (Exception)
            {
                lblMessage.Text = "The server cannot be reached. Please try again.";
            }
            finally
            {
                btnSend.IsEnabled = true;
            }
        }
    }
}
