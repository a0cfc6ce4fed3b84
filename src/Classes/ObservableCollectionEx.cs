/*
 * An ObservableCollection that can add or replace many items with one change notification instead
 * of one per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq.Expressions;
namespace POEMate {
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx():base(){}
        public ObservableCollectionEx(IEnumerable<T> collection):base(collection){}
        public ObservableCollectionEx(List<T> list):base(list){}
        public void AddRange(IEnumerable<T> range)
        {
            // Adding through Items raises no per-item events; the three notifications below make
            // bindings reread the whole list, even for an empty range.
            foreach (var item in range)
            {
                Items.Add(item);
            }
            
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        }
        public void Reset(IEnumerable<T> range)
        {
            // The clear raises nothing itself; AddRange's Reset covers it.
            this.Items.Clear();
            this.AddRange(range);
        }
    }

}
