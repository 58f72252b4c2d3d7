/*
 * Pairs a Dictionary for lookups with a List of keys for order, and every change goes through
 * OnCollectionChanged, which raises CollectionChanged with the entry's index in that list and then
 * a Count change. Enumeration, Values and the reported indices all follow the key list, so the two
 * stores must change together.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace CoreNet.Common
{
    /// <summary>
    /// Dictionary that keeps its insertion order and raises CollectionChanged, so a view can bind
    /// to it; the items are KeyValuePair entries.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();
        private readonly List<TKey> _keys = new List<TKey>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public int Count
        {
            get { return _keys.Count; }
        }

        public IEnumerable<TValue> Values
        {
            get
            {
                foreach (TKey key in _keys)
                    yield return _items[key];
            }
        }

        public TValue this[TKey key]
        {
            get { return _items[key]; }
            set
            {
                TValue old;
                // A new key is appended through Add; an existing one keeps its place and raises
                // Replace at its index, e.g. with keys a, b, c, setting b reports index 1.
                if (!_items.TryGetValue(key, out old))
                {
                    Add(key, value);
                    return;
                }
                _items[key] = value;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                    new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, old), _keys.IndexOf(key)));
            }
        }

        public void Add(TKey key, TValue value)
        {
            // Dictionary.Add throws on a duplicate key before _keys changes, so a failed Add
            // leaves both stores in step and raises nothing.
            _items.Add(key, value);
            _keys.Add(key);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                new KeyValuePair<TKey, TValue>(key, value), _keys.Count - 1));
        }

        public bool Remove(TKey key)
        {
            TValue old;
            if (!_items.TryGetValue(key, out old)) return false;
            // IndexOf scans the list, so removal takes time in proportion to Count; the index is
            // read before removal so the event reports where the entry was.
            int index = _keys.IndexOf(key);
            _items.Remove(key);
            _keys.RemoveAt(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                new KeyValuePair<TKey, TValue>(key, old), index));
            return true;
        }

        public bool ContainsKey(TKey key)
        {
            return _items.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _items.TryGetValue(key, out value);
        }

        public void Clear()
        {
            _items.Clear();
            _keys.Clear();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Changing the dictionary while this runs makes the List enumerator throw on its next
        /// step.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (TKey key in _keys)
                yield return new KeyValuePair<TKey, TValue>(key, _items[key]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
            // Count is announced on every change, Replace included, though only Add, Remove and
            // Clear alter it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
        }
    }
}
