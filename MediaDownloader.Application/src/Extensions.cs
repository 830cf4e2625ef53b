using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;

namespace MediaDownloader.Application
{
    public static class Extensions
    {
        #region IsolatedStorageSettings

        /// <summary>
        /// The stored value, or default(T) when the key was never set.
        /// </summary>
        public static T GetOrDefault<T>(this IsolatedStorageSettings settings, string key)
        {
            return settings.GetOrDefault(key, default(T));
        }

        public static T GetOrDefault<T>(this IsolatedStorageSettings settings, string key, T defaultValue)
        {
            T value;
            return settings.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// The stored value; throws KeyNotFoundException when the key was never set.
        /// </summary>
        public static T Get<T>(this IsolatedStorageSettings settings, string key)
        {
            return (T)settings[key];
        }

        /// <summary>
        /// Stores the value and saves the settings at once.
        /// </summary>
        public static void Set(this IsolatedStorageSettings settings, string key, object value)
        {
            settings[key] = value;
            settings.Save();
        }

        #endregion

        #region String

        /// <summary>
        /// The text after the first <paramref name="start"/>, or null when it does not occur.
        /// </summary>
        public static string JustAfter(this string text, string start)
        {
            int index = text.IndexOf(start, StringComparison.Ordinal);
            return index < 0 ? null : text.Substring(index + start.Length);
        }

        /// <summary>
        /// The text between the first <paramref name="start"/> and the next <paramref name="end"/>;
        /// without an end, the rest of the text.
        /// </summary>
        public static string JustAfter(this string text, string start, string end)
        {
            string after = text.JustAfter(start);
            if (after == null)
            {
                return null;
            }
            int index = after.IndexOf(end, StringComparison.Ordinal);
            return index < 0 ? after : after.Substring(0, index);
        }

        public static string ToBase64(this string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string FromBase64(this string text)
        {
            byte[] bytes = Convert.FromBase64String(text);
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        #endregion

        #region Collections

        public static bool HasItems<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }

        #endregion
    }
}
