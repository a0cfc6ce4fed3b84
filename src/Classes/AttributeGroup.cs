/*
 * Holds a titled list of AttributeSum items and raises PropertyChanged when the title or the list
 * is replaced; the constructor uses the key as title and starts with an empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace POEMate
{
    public class AttributeGroup : INotifyPropertyChanged
    {
        public AttributeGroup(string key)
        {
            Title = key;
            ListData = new List<AttributeSum>();
        }

        string _key;
        public string Title
        {
            get { return _key; }
            set
            {
                // Ordinal comparison skips the event when the new title matches exactly, including
                // when both are null.
                if (
                    String.Equals(_key, value, StringComparison.Ordinal))
                    return;
                _key = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Title)));
            }
        }

        List<AttributeSum> _items;
        public List<AttributeSum> ListData
        {
            get { return _items; }
            set
            {
                // This compares list references, so adding to the current list raises no event;
                // only assigning a different list does.
                if (object.Equals(_items, value))
                    return;
                _items = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ListData)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
