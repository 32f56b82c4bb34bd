using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace POST.Converters
{
    //
    // Sample binding:
    // See: https://developer.xamarin.com/guides/xamarin-forms/data-binding/converters/
    //      x:Key="InvertBooleanConverter"
    //
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool v)
            {
                return !v;
            }

            // Values that are not bool, including null, pass through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool v)
            {
                return !v;
            }

            // The same rule applies in both directions, so a two-way binding round-trips.
            return value;
        }
    }

    /// <summary>
    /// Converts a value to an order of magnitude version. Examples: 1000 to 1K. Precision is governed by
    /// the parameter passed as an integer, which specifies the number of decimal places. Ranges between 1-4.
    /// </summary>
    public class OrderOfMagnitudeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed decimal is shortened. An int, a double or null yields an empty string.
            if (value is decimal decValue)
            {
                // Limit the precision to the defaults, minimum 1 decimal place and maximum of 4.
                var precision = 2;
                // A parameter that is not a boxed int, such as the string that XAML passes, leaves
                // the default of 2.
                if (parameter is int val)
                {
                    precision = Clamp(val);
                }

                // Determine the modifier for the displayed precision.
                var unitModifier = string.Empty;

                // Evaluate magnitude on the absolute value of the number.
                if (Math.Abs(decValue) >= (long)1E12)
                {
                    decValue /= (long)1E12;
                    unitModifier = "T";
                }
                else if (Math.Abs(decValue) >= (long)1e9)
                {
                    decValue /= (long)1e9;
                    unitModifier = "B";
                }
                else if (Math.Abs(decValue) >= (long)1e6)
                {
                    decValue /= (long)1e6;
                    unitModifier = "M";
                }
                else if (Math.Abs(decValue) >= (long)1e3)
                {
                    decValue /= (long)1e3;
                    unitModifier = "K";
                    // In the thousands, a requested 1 becomes 2 and a requested 4 becomes 3.
                    precision = Clamp(precision, 2, 3);  // Limit decimal precision to 2 or 3 depending.
                }
                else
                {
                    // Values under a thousand always drop their decimals, so 12.75 shows as "13".
                    precision = 0;
                }

                // Return a formatted decimal to the specified precision.
                switch (precision)
                {
                    case 0:
                        return string.Format("{0:N0}{1}", decValue, unitModifier);
                    case 1:
                        return string.Format("{0:N1}{1}", decValue, unitModifier);
                    case 2:
                        return string.Format("{0:N2}{1}", decValue, unitModifier);
                    case 3:
                        return string.Format("{0:N3}{1}", decValue, unitModifier);
                    case 4:
                        return string.Format("{0:N4}{1}", decValue, unitModifier);
                    default:
                        return string.Format("{0:N}{1}", decValue, unitModifier);   // Preserve the default precision.
                }
            }

            return string.Empty;
        }

        // Does exactly the same as this.Convert(), but does not format a decimal into a string,
        // because it's intended to be used by entry boxes for converting user inputs.
        public object Convert_NoZeroFraction(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is decimal decValue)
            {
                // Limit the precision to the defaults, minimum 1 decimal place and maximum of 4.
                var precision = 2;
                if (parameter is int val)
                {
                    precision = Clamp(val);
                }

                // Determine the modifier for the displayed precision.
                var unitModifier = string.Empty;

                // Evaluate magnitude on the absolute value of the number.
                if (Math.Abs(decValue) >= (long)1E12)
                {
                    decValue /= (long)1E12;
                    unitModifier = "T";
                }
                else if (Math.Abs(decValue) >= (long)1e9)
                {
                    decValue /= (long)1e9;
                    unitModifier = "B";
                }
                else if (Math.Abs(decValue) >= (long)1e6)
                {
                    decValue /= (long)1e6;
                    unitModifier = "M";
                }
                else if (Math.Abs(decValue) >= (long)1e3)
                {
                    decValue /= (long)1e3;
                    unitModifier = "K";
                    precision = Clamp(precision, 2, 3);  // Limit decimal precision to 2 or 3 depending.
                }
                else
                {
                    precision = 0;
                }

                // If we're in OM terms at this stage, then we should check for a non-zero fraction
                // to avoid cases when we have for example 9.000 -> 9.00K or 9.00. We want to see
                // only 9K, and so only add the decimal portion of the number if it's a non-zero
                // quantity.
                if (decValue % 1 != 0)
                {

                    // Return a formatted decimal to the specified precision.
                    switch (precision)
                    {
                        case 0:
                            return string.Format("{0:N0}{1}", decValue, unitModifier);
                        case 1:
                            return string.Format("{0:N1}{1}", decValue, unitModifier);
                        case 2:
                            return string.Format("{0:N2}{1}", decValue, unitModifier);
                        case 3:
                            return string.Format("{0:N3}{1}", decValue, unitModifier);
                        case 4:
                            return string.Format("{0:N4}{1}", decValue, unitModifier);
                        default:
                            return string.Format("{0:N}{1}", decValue, unitModifier);   // Preserve the default precision.
                    }
                }
                else
                {
                    // Whole values lose their fraction, e.g. 5,000,000 becomes 5 and shows as
                    // "5M".
                    return string.Format("{0:N0}{1}", decValue, unitModifier);
                }
            }

            return string.Empty;
        }

        // Converting back to the decimal currently not implemented.
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings using this converter must be one-way, or writing back throws.
            throw new NotImplementedException(nameof(OrderOfMagnitudeConverter) + " is implemented one-way.");
        }

        /// <summary>
        /// This assumes min is no greater than max, and out-of-range values snap to the nearer
        /// bound.
        /// </summary>
        private static int Clamp(int value, int min = 1, int max = 4)
        {
            if (value > max)
            {
                return max;
            }
            else if (value < min)
            {
                return min;
            }
            else
            {
                return value;
            }
        }
    }
}
