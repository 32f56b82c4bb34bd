/*
 * Logs a user in. The form fields are validated locally, then the password is sent through a new
 * AthenaClient. Only on a success status is the session stored, the device registered for alerts,
 * the form saved and the main page installed. The stock, broker and composite-chart feed requests
 * follow after that. The constructor prefills the fields from Store.LoginForm, clearing the saved
 * password first when the page comes after a logout.
 */
using POST.DataSources;
using POST.Models;
using System;
using System.Threading;
using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The first page: user id and password, checked by the trading server. The last user id, and
    /// the password if it was to be remembered, come from Store.LoginForm; after a logout the
    /// remembered password is cleared.
    /// </summary>
    public class LoginPage : ContentPage
    {
        readonly Entry entryUserId;
        readonly Entry entryPassword;
        readonly Switch switchRememberPassword;
        readonly Button btnLogin;
        readonly Label lblMessage;

        public LoginPage(bool loggedOut)
        {
            // The password is cleared before the state is read, so after a logout the password
            // field starts empty while the user id stays.
            if (loggedOut && Store.LoginForm.GetState() != null)
                Store.LoginForm.ClearPassword();
            var loginForm = Store.LoginForm.GetState();

            Title = "Login";
            BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"];
            entryUserId = new Entry { Placeholder = "User ID", Text = loginForm?.UserId };
            entryPassword = new Entry { Placeholder = "Password", IsPassword = true, Text = loginForm?.Password, ReturnType = ReturnType.Go };
            entryPassword.Completed += (sender, e) => Login();
            switchRememberPassword = new Switch { IsToggled = loginForm?.RememberPassword == true };
            btnLogin = new Button { Text = "LOGIN", BackgroundColor = (Color)Application.Current.Resources["AccentColor"] };
            btnLogin.Clicked += (sender, e) => Login();
            lblMessage = new Label { TextColor = (Color)Application.Current.Resources["DangerColor"], HorizontalTextAlignment = TextAlignment.Center };

            Content = new StackLayout
            {
                Padding = new Thickness(30),
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Image { Source = "logo_post.png", HeightRequest = 80 },
                    entryUserId,
                    entryPassword,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { new Label { Text = "Remember password", VerticalOptions = LayoutOptions.Center }, switchRememberPassword }
                    },
                    btnLogin,
                    lblMessage,
                }
            };
        }

        async void Login()
        {
            var userId = entryUserId.Text?.Trim();
            var password = entryPassword.Text;
            // A whitespace-only user id counts as empty because of the Trim above; the password is
            // not trimmed.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(password))
            {
                lblMessage.Text = "Please enter your user ID and password.";
                return;
            }
            // This local check rejects the password before any request is made.
            if (!Password.IsValid(password))
            {
                lblMessage.Text = "A password has 8 letters or digits, one of them a capital letter.";
                return;
            }

            // The button is disabled during the attempt, so neither Enter nor the button can start
            // a second login; the finally turns it back on for every path, including the early
            // return on a failed status.
            btnLogin.IsEnabled = false;
            lblMessage.Text = "";
            try
            {
                var client = new AthenaClient(userId);
                var response = await client.LoginAsync(password, new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);
                if (!response.IsSuccessStatusMessage)
                {
                    // The server's own message is shown, and no session or form is stored.
                    lblMessage.Text = response.Message;
                    return;
                }

                Store.AthenaSession.Login(new AthenaSession(userId, null, false, client));
                AlertClient.Default.RegisterDeviceAsync(userId, AppSettings.FirebaseId, typeof(App).Assembly.GetName().Name, CancellationToken.None);
                var remember = switchRememberPassword.IsToggled;
                // With remember off, the saved form keeps the user id but a null password.
                Store.LoginForm.Set(new LoginForm(userId, remember ? password : null, remember));
                // The main page is installed before the feed requests below, so waiting on the
                // feed does not keep the login screen up.
                Application.Current.MainPage = new MainPage();

                // The first screens need the stock list, the brokers and the composite's chart from the feed.
                var feed = DataFeedClient.StateManager.Current;
                await feed.RequestStockInitAsync();
                feed.BrokerInitRequestAsync();
                await feed.SubscribeCompositeChartAsync();
            }
            catch (Exception)
            {
                lblMessage.Text = "The trading server cannot be reached. Please try again.";
            }
            finally
            {
                btnLogin.IsEnabled = true;
            }
        }
    }
}
