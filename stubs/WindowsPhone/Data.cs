// Stand-in for the Windows Phone platform: CollectionViewSource, a filtered view over its source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace System.ComponentModel
{
    public interface ICollectionView : IEnumerable
    {
        /// <summary>Items it refuses are left out of the view; null shows all.</summary>
        Predicate<object> Filter { get; set; }
    }
}

namespace System.Windows.Data
{
    public class CollectionViewSource
    {
        private object _source;

        /// <summary>A new source gets a new view (with no filter).</summary>
        public object Source
        {
            get { return _source; }
            set
            {
                _source = value;
                View = value == null ? null : new CollectionView((IEnumerable)value);
            }
        }

        public ICollectionView View { get; private set; }

        private class CollectionView : ICollectionView
        {
            private readonly IEnumerable _source;

            public CollectionView(IEnumerable source)
            {
                _source = source;
            }

            public Predicate<object> Filter { get; set; }

            public IEnumerator GetEnumerator()
            {
                var items = new List<object>();
                foreach (var item in _source)
                {
                    if (Filter == null || Filter(item))
                    {
                        items.Add(item);
                    }
                }
                return items.GetEnumerator();
            }
        }
    }
}
