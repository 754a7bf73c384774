/*
 * Turns an expression string into a number. Spaces are removed first. The text is then tried as an
 * int, then a long, then a double, all in the invariant culture. Only if all three fail is it
 * evaluated by a shared DataTable.
 */
namespace Agilent.SS.Framework
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Singleton parser class
    /// </summary>
    public sealed class Parser : Singleton<Parser>
    {
        /// <summary>
        /// Data table.
        /// </summary>
        private System.Data.DataTable dataTable = new System.Data.DataTable();

        /// <summary>
        /// Initializes a new instance of the <see cref="Parser"/> class.
        /// </summary>
        private Parser()
        {
            // Fixes the table's locale to the invariant culture, whatever the current thread
            // culture is.
            this.dataTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Computes a string expression and returns a result.
        /// </summary>
        /// <param name="expression">String expression.</param>
        /// <returns>The result of the expression or value.</returns>
        public object Compute(string expression)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return null;
            }

            // Only the space character is stripped, so "1 000" parses as the int 1000 and "2 * 3"
            // becomes "2*3"; tabs are kept.
            string input = expression.Replace(" ", string.Empty);
            object result = null;

            try
            {
                // A wider type is tried only when the narrower parse throws: "7" gives an int,
                // "3000000000" overflows int and gives a long, "1.5" gives a double.
                result = int.Parse(input, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            catch
            {
            }

            if (result == null)
            {
                try
                {
                    result = long.Parse(input, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo);
                }
                catch
                {
                }
            }

            if (result == null)
            {
                try
                {
                    result = double.Parse(input, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.NumberFormatInfo.InvariantInfo);
                }
                catch
                {
                }
            }

            if (result == null)
            {
                try
                {
                    // The empty filter evaluates the expression alone. A non-null result is
                    // converted to double, so "2*3" yields 6.0, while any failure leaves result
                    // null.
                    object value = this.dataTable.Compute(input, string.Empty);
                    if (value != null)
                    {
                        result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                }
                catch
                {
                }
            }

            // The result is a boxed int, long or double, or null when every step fails.
            return result;
        }
    }
}
