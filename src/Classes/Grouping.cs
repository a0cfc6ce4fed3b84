/*
 * An observable collection tagged with a key and an expanded flag, each of which raises
 * PropertyChanged only when its value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace POEMate
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        K _key;
        public K Key
        {
            get { return _key; }
            // The setter is private, so only the constructor assigns the key.
            private set
            {
                if (object.Equals(_key, value))
                    return;
                _key = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Key)));
            }
        }

        bool _expanded;
        public bool Expanded
        {
            get
            {
                return _expanded;
            }

            set
            {
                if (_expanded == value)
                    return;
                _expanded = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Expanded)));
            }
        }

        public Grouping(K key, IEnumerable<T> items, bool expanded)
        {
            Key = key;
            Expanded = expanded;
            // A null items sequence yields an empty group; items go straight into Items, so no
            // CollectionChanged fires during construction.
            if (items != null)
            {
                foreach (T item in items)
                    this.Items.Add(item);
            }
        }
    }
}
