// Stand-in for the maker's CommonUtils library (see README.md): small shared helpers.
using System;
using System.Collections.Generic;
using System.Text;

namespace CommonUtils.Annotations
{
    /// <summary>Marks a value that must not be null.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}

namespace CommonUtils.Common
{
    public static class DateTimeExtensions
    {
        /// <summary>Each day from the start's date to the end's date, both included.</summary>
        public static IEnumerable<DateTime> GetDatesBetween(this DateTime start, DateTime end)
        {
            for (var date = start.Date; date <= end.Date; date = date.AddDays(1))
                yield return date;
        }
    }
}

namespace CommonUtils.Log.Helpers
{
    public static class ExceptionExpander
    {
        /// <summary>The exception's message with those of its inner exceptions, then its stack.</summary>
        public static string Expand(this Exception exception)
        {
            var text = new StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
                text.AppendLine($"{current.GetType().FullName}: {current.Message}");
            return text.Append(exception.StackTrace).ToString();
        }
    }
}
