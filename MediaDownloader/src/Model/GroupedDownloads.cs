/*
 * Observable list of items that share one group key, with equality and hashing based only on that
 * key, so two groups with equal keys match.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MediaDownloader.Model
{
    public class GroupedDownloads<TElement> : ObservableCollection<TElement>
    {
        private readonly object _key;
        public object Key
        {
            get { return _key; }
        }

        public GroupedDownloads(object key, IEnumerable<TElement> items)
        {
            // The key must be a boxed char, because the cast throws for any other type; any char
            // that is not a letter or digit, such as '-', becomes '#'.
            _key = char.IsLetterOrDigit((char)key) ? key : '#';
            foreach (TElement item in items)
            {
                Add(item);
            }
        }

        public override bool Equals(object obj)
        {
            var downloadsGroup = obj as GroupedDownloads<TElement>;
            return downloadsGroup != null && Key.Equals(downloadsGroup.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }
}
