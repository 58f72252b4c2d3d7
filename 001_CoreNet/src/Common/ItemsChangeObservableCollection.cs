/*
 * Keeps a PropertyChanged handler on every item currently in the collection and turns any item's
 * property change into a Reset notification, so a bound view re-reads all items.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace CoreNet.Common
{
    /// <summary>
    /// ObservableCollection that also raises CollectionChanged (as a reset) when a property of one
    /// of its items changes.
    /// </summary>
    public class ItemsChangeObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Replace and Move list items in both OldItems and NewItems, so a moved item is
            // unsubscribed and then subscribed again and keeps one handler.
            if (e.OldItems != null)
                foreach (T item in e.OldItems)
                    item.PropertyChanged -= Item_PropertyChanged;
            if (e.NewItems != null)
                foreach (T item in e.NewItems)
                    item.PropertyChanged += Item_PropertyChanged;
            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// A Reset carries no OldItems, so the handlers are removed here, before the base empties
        /// Items.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (T item in Items)
                item.PropertyChanged -= Item_PropertyChanged;
            base.ClearItems();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
