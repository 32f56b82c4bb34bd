/*
 * Formats nullable decimals as financial display text and picks a text color from their sign.
 * Every text method returns "-" for null, wraps negative values in parentheses and adds a unit
 * suffix where one applies. Output uses the current culture's number format.
 */
using POST.Constants;
using Xamarin.Forms;


namespace POST.Pages.StockPages
{
    public static class StockFinancialsDecimalExtensions
    {
        public static string ToFinancialMillionText(this decimal? valueInMillions)
        {
            // {0:N0} 
            if (valueInMillions != null)
            {
                if (valueInMillions >= 0M)
                    return $"{valueInMillions:N0} M";
                // The value is not negated, so the minus sign stays inside the parentheses; for
                // example, -1234.6 gives "(-1,235 M)" under en-US.
                return $"({valueInMillions:N0} M)";
            }

            return "-";
        }

        public static string ToFinancialText(this decimal? value)
        {
            // {0:N0} 
            if (value != null)
            {
                if (value >= 0M)
                    return $"{value:N0}";
                return $"({value:N0})";
            }

            return "-";
        }

        public static string ToFinancialTextWithDecimals(this decimal? value)
        {
            // {0:N} -> with decimals
            if (value != null)
            {
                if (value >= 0M)
                    return $"{value:N}";
                return $"({value:N})";
            }

            return "-";
        }

        public static string ToFinancialRatioText(this decimal? value)
        {
            // {0:N2} x
            if (value != null)
            {
                if (value >= 0M)
                    return $"{value:N2} x";
                // Unlike the million format, the suffix sits outside the parentheses, as in
                // "(-1.50) x".
                return $"({value:N2}) x";
            }

            return "-";
        }

        public static string ToFinancialPercentageText(this decimal? valueInPercent)
        {
            // {0:N2} %
            if (valueInPercent != null)
            {
                // Daten sind schon prozentual gelieferte Werte
                if (valueInPercent >= 0M)
                    return $"{valueInPercent:N2} %";
                return $"({valueInPercent:N2}) %";
            }

            return "-";
        }
        public static Color ToFinancialTextColor(this decimal? value)
        {
            if (value != null)
            {
                if (value < 0M)
                    return Colors.LoseForeground;

                if (value > 0M)
                    return Color.White;
            }

            // Zero and null both reach this line and show gray.
            return Color.Gray;
        }
    }

}
