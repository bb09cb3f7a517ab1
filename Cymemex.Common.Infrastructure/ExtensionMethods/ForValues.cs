using System;
using System.Globalization;

namespace Cymemex.Common.Infrastructure.ExtensionMethods
{
    /// <summary>
    /// Number helpers.
    /// </summary>
    public static class ForDouble
    {
        /// <summary>
        /// True when the two values are equal to the given number of decimals, i.e. differ by less
        /// than half a unit of the last decimal: 1.0004 equals 1.0 to 3 decimals, 1.0006 does not.
        /// </summary>
        public static bool Equal(this double value, double other, int decimals)
        {
            return Math.Abs(value - other) < 0.5 * Math.Pow(10, -decimals);
        }

        /// <summary>
        /// True for a finite value with no fractional part.
        /// </summary>
        public static bool IsInteger(this double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value) && Math.Floor(value) == value;
        }
    }

    /// <summary>
    /// Helpers for values of any type, such as the object values of the data model.
    /// </summary>
    public static class ForObject
    {
        /// <summary>
        /// True when the value, read as invariant-culture text, converts to T and lies between min
        /// and max (both included): "127".BetweenLimits&lt;sbyte&gt;(...) passes, "128", "1.5", "" and
        /// null do not.
        /// </summary>
        public static bool BetweenLimits<T>(this object value, T min, T max) where T : IComparable<T>
        {
            string text = value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
            if (string.IsNullOrWhiteSpace(text))
                return false;

            T number;
            try
            {
                number = (T)Convert.ChangeType(text.Trim(), typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            return number.CompareTo(min) >= 0 && number.CompareTo(max) <= 0;
        }
    }
}
