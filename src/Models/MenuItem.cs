using System;

namespace POST.Models
{
    /// <summary>
    /// One sidebar entry: its FontAwesome glyph, its title and the page type MainPage opens for it.
    /// </summary>
    public class MenuItem
    {
        public int Id { get; }
        public string Icon { get; }
        public string Title { get; }
        public Type TargetType { get; }

        public MenuItem(int id, string icon, string title, Type targetType)
        {
            Id = id;
            Icon = icon;
            Title = title;
            TargetType = targetType;
        }

        /// <summary>
        /// The target of the Logout entry: MainPage logs out instead of opening a page.
        /// </summary>
        public sealed class LogoutMenu { }
    }
}
