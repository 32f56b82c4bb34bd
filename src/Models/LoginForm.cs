namespace POST.Models
{
    /// <summary>
    /// What the login page remembers; without a saved password only the user id is kept.
    /// </summary>
    public class LoginForm
    {
        public string UserId { get; }
        public string Password { get; }
        public bool? RememberPassword { get; }

        public LoginForm(string userId, string password, bool? rememberPassword)
        {
            UserId = userId;
            Password = password;
            RememberPassword = rememberPassword;
        }
    }
}
