/*
 * Result types for the news endpoints. InternalNews is keyed by Id and ExternalNewsSnippet by
 * MessageNo. Equals and GetHashCode use that key alone, so a fresh copy from the server matches
 * one already held, and UpdateWith copies the newer fields onto the held instance. The
 * [JsonIgnore] properties are worked out on each read and are never serialised.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using POST.Models;
using Xamarin.Forms;

namespace POST.DataSources.ApiResponses
{
    public class ApiResult<T>
    {
        public T Result { get; set; }
    }

    public enum InternalNewsCategory
    {
        TordalixNews
    }

    /// <summary>
    /// Two items are the same news when their Id is, so a fresh copy from the server shows as saved.
    /// </summary>
    public class InternalNews : IUniqueIndexable<int>
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Notes { get; set; }
        public string FileName { get; set; }
        public string CategoryName { get; set; }
        public string CategoryIcon { get; set; }
        public string AccentHex { get; set; }

        [JsonIgnore]
        public string CleanedNotes => Regex.Replace(Notes ?? "", "<[^>]*>", "").Trim();

        [JsonIgnore]
        public Color AccentColor => Color.FromHex(AccentHex ?? "#000000");

        [JsonIgnore]
        public bool Saved => Stores.Store.SavedNewsCollection.GetState().Contains(this);

        /// <summary>
        /// Id is not copied, and an object of another type is ignored.
        /// </summary>
        public void UpdateWith(object obj)
        {
            if (obj is InternalNews news)
                (Title, Notes, FileName, CategoryName, CategoryIcon, AccentHex) = (news.Title, news.Notes, news.FileName, news.CategoryName, news.CategoryIcon, news.AccentHex);
        }

        public override bool Equals(object obj) => obj is InternalNews other && other.Id == Id;

        /// <summary>
        /// The hash is the Id, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode() => Id;
    }

    /// <summary>
    /// A snippet and its full article (ExternalNews) with the same MessageNo are the same news.
    /// </summary>
    public class ExternalNewsSnippet : IUniqueIndexable<int>
    {
        public int MessageNo { get; set; }
        public string Title { get; set; }
        public string SourceName { get; set; }
        public string SourceIcon { get; set; }

        [JsonIgnore]
        public int Id => MessageNo;

        [JsonIgnore]
        public bool Saved => Stores.Store.SavedNewsCollection.GetState().Contains(this);

        public virtual void UpdateWith(object obj)
        {
            if (obj is ExternalNewsSnippet news)
                (Title, SourceName, SourceIcon) = (news.Title, news.SourceName, news.SourceIcon);
        }

        /// <summary>
        /// The type test accepts any ExternalNewsSnippet, so an ExternalNews and a snippet with the
        /// same MessageNo are equal in either order.
        /// </summary>
        public override bool Equals(object obj) => obj is ExternalNewsSnippet other && other.MessageNo == MessageNo;

        public override int GetHashCode() => MessageNo;
    }

    public class ExternalNews : ExternalNewsSnippet
    {
        public string Content { get; set; }

        /// <summary>
        /// Content is copied only from a full ExternalNews; updating from a snippet leaves the
        /// stored Content as it was.
        /// </summary>
        public override void UpdateWith(object obj)
        {
            base.UpdateWith(obj);
            if (obj is ExternalNews news)
                Content = news.Content;
        }
    }
}
