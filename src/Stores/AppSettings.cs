/*
 * Reads and writes the app's settings through CrossSettings, storing each value as a JSON string
 * under the name of its property. Every getter deserializes on each read and every setter
 * serializes on each write. A returned list or object is therefore a new instance, and changes to
 * it persist only when it is assigned back. Two fixed colour tables sit alongside the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Plugin.Settings;
using POST.Models;
using Xamarin.Forms;

namespace POST.Stores
{
    /// <summary>
    /// The app's persisted settings, kept through Plugin.Settings; complex values are stored as JSON.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Auto writes a type name wherever the runtime type differs from the declared one, so
        /// items in SavedNewsCollection's List&lt;object&gt; come back as their own types.
        /// </summary>
        static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        static T Get<T>(string key, T defaultValue)
        {
            // A missing or empty value returns the default without deserializing.
            var json = CrossSettings.Current.GetValueOrDefault(key, null);
            // Deserializing uses the same settings as writing, so the stored type names are read
            // back.
            return string.IsNullOrEmpty(json) ? defaultValue : JsonConvert.DeserializeObject<T>(json, JsonSettings);
        }

        static void Set<T>(string key, T value) =>
            CrossSettings.Current.AddOrUpdateValue(key, JsonConvert.SerializeObject(value, typeof(T), JsonSettings));

        /// <summary>
        /// Five entries, so valid indices are 0–4.
        /// </summary>
        public static readonly Color[] BrokerTypeColor =
        {
            Color.FromHex("#FFFFFF"), Color.FromHex("#A020F0"), Color.FromHex("#00BFFF"), Color.FromHex("#FFD700"), Color.FromHex("#FF8C00")
        };

        /// <summary>
        /// Twelve entries, so valid indices are 0–11.
        /// </summary>
        public static readonly Color[] SectorColor =
        {
            Color.FromHex("#FFFFFF"), Color.FromHex("#8BC34A"), Color.FromHex("#795548"), Color.FromHex("#9E9E9E"), Color.FromHex("#FF9800"),
            Color.FromHex("#E91E63"), Color.FromHex("#3F51B5"), Color.FromHex("#00BCD4"), Color.FromHex("#FFEB3B"), Color.FromHex("#9C27B0"),
            Color.FromHex("#F44336"), Color.FromHex("#2196F3")
        };

        public static string BrokerAccountId
        {
            get => Get<string>(nameof(BrokerAccountId), null);
            set => Set(nameof(BrokerAccountId), value);
        }

        public static ChartMode ChartMode
        {
            // When nothing is stored, the enum's zero value is returned.
            get => Get(nameof(ChartMode), default(ChartMode));
            set => Set(nameof(ChartMode), value);
        }

        public static RunningTradeFilterStockIds CustomRunningTradeFilterStockIds
        {
            // Returns a new empty instance each time nothing is stored.
            get => Get(nameof(CustomRunningTradeFilterStockIds), new RunningTradeFilterStockIds());
            set => Set(nameof(CustomRunningTradeFilterStockIds), value);
        }

        /// <summary>This install's id for push messages, made at its first use.</summary>
        public static string FirebaseId
        {
            // The first read with nothing stored makes a 32-hex-digit Guid (format "N" has no
            // hyphens) and saves it through the setter; later reads return the saved value.
            get => Get<string>(nameof(FirebaseId), null) ?? (FirebaseId = Guid.NewGuid().ToString("N"));
            set => Set(nameof(FirebaseId), value);
        }

        public static LoginForm LoginForm
        {
            get => Get<LoginForm>(nameof(LoginForm), null);
            set => Set(nameof(LoginForm), value);
        }

        public static ViewMode MarketMoversViewMode
        {
            get => Get(nameof(MarketMoversViewMode), default(ViewMode));
            set => Set(nameof(MarketMoversViewMode), value);
        }

        public static List<StockId> RecentStockIds
        {
            // Adding to the returned list changes nothing stored until the list is assigned back.
            get => Get(nameof(RecentStockIds), new List<StockId>());
            set => Set(nameof(RecentStockIds), value);
        }

        /// <summary>Never empty: StockPage shows the last of it.</summary>
        public static IReadOnlyList<StockId> RecentStockIdsForStoreInitalState =>
            RecentStockIds.Any() ? RecentStockIds : new List<StockId> { new StockId("AALI", MarketType.RG) };

        public static SortKey RegionalIndicesSortKey
        {
            get => Get(nameof(RegionalIndicesSortKey), default(SortKey));
            set => Set(nameof(RegionalIndicesSortKey), value);
        }

        public static SortKey WatchListSortKey
        {
            get => Get(nameof(WatchListSortKey), default(SortKey));
            set => Set(nameof(WatchListSortKey), value);
        }

        public static string RunningtradeFilterGroupSelected
        {
            get => Get<string>(nameof(RunningtradeFilterGroupSelected), null);
            set => Set(nameof(RunningtradeFilterGroupSelected), value);
        }

        public static IReadOnlyList<object> SavedNewsCollection
        {
            get => Get<List<object>>(nameof(SavedNewsCollection), new List<object>());
            // ToList turns any IReadOnlyList into a List<object>, the type the getter reads back.
            set => Set(nameof(SavedNewsCollection), value.ToList());
        }

        /// <summary>"1" shows the order dialog's confirmation step.</summary>
        public static string ShowAddedConfirmationDialog
        {
            // Returns "1" when nothing has been stored.
            get => Get(nameof(ShowAddedConfirmationDialog), "1");
            set => Set(nameof(ShowAddedConfirmationDialog), value);
        }
    }
}
