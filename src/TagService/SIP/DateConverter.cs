using System;
using System.Globalization;

namespace TagService.SIP
{
    internal static class DateConverter
    {
        /// <summary>
        /// Перевод даты в строку формата SIP
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string DateToSipFormat(DateTime date)
        {
            // SIP date layout: 8-digit date, four spaces, 6-digit time, 18 characters in all,
            // on the 24-hour clock: 14:05:00 is written as 140500.
            return date.ToString("yyyyMMdd    HHmmss");
        }

        /// <summary>
        /// Перевод строки формата SIP в дату
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime? SipDateToDate(string value)
        {
            // Anything that is not exactly the 18-character SIP layout counts as no date.
            if (value.Length != 18)
            {
                return null;
            }

            DateTime dateTime;
            if(!DateTime.TryParseExact(value, "yyyyMMdd    HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                return null;
            }

            return dateTime;
        }

        /// <summary>
        /// Возвращает дату через 15 дней от текущей
        /// </summary>
        /// <returns></returns>
        public static DateTime GetReturnDate()
        {
            // Return date is always 15 days from the local "now", e.g. the 1st gives the 16th.
            return DateTime.Now.AddDays(15);
        }
    }
}
