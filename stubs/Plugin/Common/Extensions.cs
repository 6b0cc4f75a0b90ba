// Stand-in for the game plugin's list and time extensions.
using System;
using System.Collections.Generic;

namespace RentaBex.Common.Plugin.Utils.Extensions
{
    /// <summary>List helpers; typed on List/ICollection so they win over System.Linq's when both are imported.</summary>
    public static class CollectionExtensions
    {
        /// <summary>The first item, or the default value when the list is empty.</summary>
        public static T First<T>(this List<T> list) => list.Count > 0 ? list[0] : default;

        /// <summary>The last item, or the default value when the list is empty.</summary>
        public static T Last<T>(this List<T> list) => list.Count > 0 ? list[list.Count - 1] : default;

        /// <summary>A new list of the collection's items.</summary>
        public static List<T> ToList<T>(this ICollection<T> collection) => new List<T>(collection);
    }

    /// <summary>Time helpers.</summary>
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// The duration in its largest whole unit, e.g. "45 s", "3 min", "2 h", "1 day", "1 week";
        /// format is the number format ("0.#" when empty).
        /// </summary>
        public static string ToStringExtended(this TimeSpan timeSpan, string format)
        {
            if (string.IsNullOrEmpty(format))
                format = "0.#";
            if (timeSpan.TotalDays >= 7)
                return Plural(timeSpan.TotalDays / 7, format, "week");
            if (timeSpan.TotalDays >= 1)
                return Plural(timeSpan.TotalDays, format, "day");
            if (timeSpan.TotalHours >= 1)
                return timeSpan.TotalHours.ToString(format) + " h";
            if (timeSpan.TotalMinutes >= 1)
                return timeSpan.TotalMinutes.ToString(format) + " min";
            return timeSpan.TotalSeconds.ToString(format) + " s";
        }

        private static string Plural(double value, string format, string unit)
        {
            string number = value.ToString(format);
            return number + " " + unit + (number == "1" ? string.Empty : "s");
        }
    }
}
