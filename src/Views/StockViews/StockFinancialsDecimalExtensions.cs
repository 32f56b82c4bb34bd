using Xamarin.Forms;

namespace POST.Views.StockViews;

/// <summary>
/// Extensions for formatting nullable decimals for financial display.
/// </summary>
public static class StockFinancialsDecimalExtensions
{
    /// <summary>
    /// Formats a nullable decimal as millions with a trailing "M".
    /// Example: 72969 displays as "72,969 M".
    /// </summary>
    public static string ToFinancialMillionText(this decimal? valueInMillions)
    {
        // A missing value shows as a dash so the user can tell it apart from a reported zero.
        if (valueInMillions is null)
            return "-";

        if (valueInMillions.Value < 0)
            return $"({-valueInMillions.Value:N0} M)"; /* Negative numbers in parentheses. */

        // Zero takes this branch and shows "0 M". N0 rounds to whole millions and uses the current
        // culture's group separator, so 1234.5 shows as "1,235 M" under an en-US culture.
        return $"{valueInMillions.Value:N0} M";
    }

    /// <summary>
    /// Formats a nullable decimal as a whole number with thousands separators.
    /// </summary>
    public static string ToFinancialText(this decimal? value)
    {
        if (value is null)
            return "-";

        if (value.Value < 0)
            return $"({-value.Value:N0})"; /* Negative numbers in parentheses. */

        return $"{value.Value:N0}";
    }

    /// <summary>
    /// Formats a nullable decimal with thousands separators and the culture's default number of decimals.
    /// </summary>
    public static string ToFinancialTextWithDecimals(this decimal? value)
    {
        if (value is null)
            return "-";

        if (value.Value < 0)
            return $"({-value.Value:N})"; /* Negative numbers in parentheses. */

        // Plain "N" takes its decimal count from the current culture, so 1234.5 shows as
        // "1,234.50" where that count is two.
        return $"{value.Value:N}";
    }

    /// <summary>
    /// Formats a nullable decimal as a ratio (two decimals) with thousands separators.
    /// </summary>
    public static string ToFinancialRatioText(this decimal? value)
    {
        if (value is null)
            return "-";

        // The " x" suffix sits outside the parentheses here, while the "M" suffix sits inside them
        // for millions.
        if (value.Value < 0)
            return $"({-value.Value:N2}) x"; /* Negative numbers in parentheses. */

        return $"{value.Value:N2} x";
    }

    /// <summary>
    /// Formats a nullable decimal as a percentage (two decimals) with thousands separators.
    /// Example: 36.10 displays as "36.10 %".
    /// </summary>
    public static string ToFinancialPercentageText(this decimal? valueInPercent)
    {
        if (valueInPercent is null)
            return "-";

        if (valueInPercent.Value < 0)
            return $"({-valueInPercent.Value:N2}) %"; /* Negative numbers in parentheses. */

        return $"{valueInPercent.Value:N2} %";
    }

    /// <summary>
    /// Returns the lose color for negative values, the default field value color for positive values
    /// and gray for zero or missing values.
    /// </summary>
    public static Color ToFinancialTextColor(this decimal? value)
    {
        if (value is null)
            return Color.Gray;

        if (value.Value < 0)
            return Constants.Colors.LoseForeground;

        if (value.Value > 0)
            return Constants.Colors.FieldValueDefaultColor;

        // Only an exact zero reaches this line, so zero gets the same gray as a missing value.
        return Color.Gray;
    }
}
