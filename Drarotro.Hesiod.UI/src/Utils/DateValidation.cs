namespace Drarotro.Hesiod.UI.Utils
{
    /// <summary>
    /// Class that validates the functions of the DaysMonthsYears format to validate the day field.
    /// </summary>
    public sealed class DateValidation
    {
        #region validations

        /// <summary>
        /// Method that corrects the default values to send to the hour and day properties.
        /// </summary>
        /// <param name="day">Numerical character of the day</param>
        public static int ValidateDay(int day)
        {
            // Clamps to 1..31 whatever the month, so 31 passes even for February. For example, 0
            // becomes 1 and 40 becomes 31.
            if (day > 31)
            {
                return 31;
            }
            else if (day < 1)
            {
                return 1;
            }
            else
            {
                return day;
            }
        }

        /// <summary>
        /// Method that corrects the default values to send to the hour and day properties.
        /// </summary>
        /// <param name="month">Numerical character of the month</param>
        public static int ValidateMonth(int month)
        {
            // Clamps to 1..12. For example, 13 becomes 12 and -5 becomes 1.
            if (month > 12)
            {
                return 12;
            }
            else if (month < 1)
            {
                return 1;
            }
            else
            {
                return month;
            }
        }

        /// <summary>
        /// Method that corrects the default values to send to the hour and day properties.
        /// </summary>
        /// <param name="year">Numerical character of the year</param>
        public static int ValidateYear(int year)
        {
            // Clamps to 1..999999. For example, 1000000 becomes 999999 and 0 becomes 1.
            if (year > 999999)
            {
                return 999999;
            }
            else if (year < 1)
            {
                return 1;
            }

            return year;
        }
        #endregion
    }
}
