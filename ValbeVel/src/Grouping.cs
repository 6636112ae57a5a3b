using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ValbeVel
{
    /// <summary>
    /// A group of list rows under its Key, for grouped ListViews.
    /// </summary>
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K Key, IEnumerable<T> Items) : base(Items)
        {
            this.Key = Key;
        }
    }
}
