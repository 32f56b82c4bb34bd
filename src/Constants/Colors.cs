/*
 * Fixed colours, each built once from a hex string when the class is first used. They are static
 * readonly rather than const because Color is a struct, which C# cannot declare const. Other code
 * reads them directly; IntradaySparkLine, for one, takes its change label and line colours from
 * the four *Foreground values. Several entries share a hex value but are separate literals, so
 * changing one never changes another.
 */
using Xamarin.Forms;

namespace POST.Constants
{
    /// <summary>
    /// The app's fixed colours: green for a gain, red for a loss, yellow for no change and grey
    /// when there is nothing to compare; _WhiteTheme variants are for light dialogs.
    /// </summary>
    public static class Colors
    {
        /// <summary>
        /// IntradaySparkLine.Show picks among these four: Gain above the previous close, Lose below
        /// it, Unchanged when equal, and Undetermined when there is no close or the previous close
        /// is zero.
        /// </summary>
        public static readonly Color GainForeground = Color.FromHex("#00E676");
        public static readonly Color LoseForeground = Color.FromHex("#FF3D4F");
        public static readonly Color UnchangedForeground = Color.FromHex("#FFD600");
        public static readonly Color UndeterminedForeground = Color.FromHex("#9E9E9E");

        public static readonly Color GainBackground = Color.FromHex("#00A152");
        public static readonly Color LoseBackground = Color.FromHex("#D32F2F");
        public static readonly Color UnchangedBackground = Color.FromHex("#B59A00");
        public static readonly Color UndeterminedBackground = Color.FromHex("#616161");

        /// <summary>
        /// This dark set has no Undetermined entry, unlike the two sets above it.
        /// </summary>
        public static readonly Color GainDarkBackground = Color.FromHex("#0D3B22");
        public static readonly Color LoseDarkBackground = Color.FromHex("#4A1418");
        public static readonly Color UnchangedDarkBackground = Color.FromHex("#3D3500");

        public static readonly Color GainForeground_WhiteTheme = Color.FromHex("#008C45");
        /// <summary>
        /// Same hex as LoseBackground.
        /// </summary>
        public static readonly Color LoseForeground_WhiteTheme = Color.FromHex("#D32F2F");
        public static readonly Color UnchangedForeground_WhiteTheme = Color.FromHex("#A68A00");
        public static readonly Color UndeterminedForeground_WhiteTheme = Color.FromHex("#757575");

        /// <summary>
        /// AskBackground_WhiteTheme and AllCashButtonBackgroundColor repeat GainBackground's hex,
        /// while BidBackground_WhiteTheme has its own value rather than LoseBackground's.
        /// </summary>
        public static readonly Color BidBackground_WhiteTheme = Color.FromHex("#E53935");
        public static readonly Color AskBackground_WhiteTheme = Color.FromHex("#00A152");

        public static readonly Color MatchedOrderStatus = Color.FromHex("#40C4FF");
        public static readonly Color Accent = Color.FromHex("#F7A600");

        public static readonly Color PageBackgroundColor = Color.FromHex("#15181D");
        public static readonly Color FieldValueDefaultColor = Color.FromHex("#FFFFFF");
        public static readonly Color FieldNameColor = Color.FromHex("#8A8F98");

        public static readonly Color PageBackgroundDialogColor = Color.FromHex("#FFFFFF");
        public static readonly Color PageTextDialogColor = Color.FromHex("#333333");
        public static readonly Color PageTitleBackgroundDialogColor_WhiteTheme = Color.FromHex("#F2F2F2");
        /// <summary>
        /// Same hex as PageBackgroundColor.
        /// </summary>
        public static readonly Color ButtonBackgroundOnWhiteColor = Color.FromHex("#15181D");
        public static readonly Color AllLimitButtonBackgroundColor = Color.FromHex("#2D7FF9");
        public static readonly Color AllCashButtonBackgroundColor = Color.FromHex("#00A152");

        /// <summary>
        /// Backgrounds of the order dialog's +5 ... +500 lot buttons, light to dark.
        /// </summary>
        public static readonly Color Add1Color = Color.FromHex("#E8F5E9");
        public static readonly Color Add2Color = Color.FromHex("#C8E6C9");
        public static readonly Color Add3Color = Color.FromHex("#A5D6A7");
        public static readonly Color Add4Color = Color.FromHex("#81C784");
        public static readonly Color Add5Color = Color.FromHex("#66BB6A");
        public static readonly Color Add6Color = Color.FromHex("#4CAF50");

        /// <summary>
        /// Same hex as Accent; NetralSortColor has a _WhiteTheme variant, AscDescSortColor has
        /// none.
        /// </summary>
        public static readonly Color AscDescSortColor = Color.FromHex("#F7A600");
        public static readonly Color NetralSortColor = Color.FromHex("#5A5F68");
        public static readonly Color NetralSortColor_WhiteTheme = Color.FromHex("#C4C4C4");
    }
}
