/*
 * Holds back change notifications while any batch is open. When the outermost batch closes after
 * at least one change, it raises one Count event, one Item[] event and one Reset event in place of
 * the per-edit events. BatchUpdate raises a shared depth counter and returns a handle whose
 * Dispose lowers it, so batches can nest.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace POEMate
{
    public class BatchingObservableCollection<T> : ObservableCollection<T>
    {
        int batchDepth;
        bool changedInBatch;

        public IDisposable BatchUpdate()
        {
            batchDepth++;
            return new Batch(this);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (batchDepth > 0)
            {
                changedInBatch = true;
                return;
            }
            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (batchDepth == 0)
            {
                base.OnPropertyChanged(e);
            }
        }

        void EndBatch()
        {
            // With two nested batches the depth goes to 2, then to 1 on the first Dispose, which
            // returns; only the drop to 0 can notify.
            if (--batchDepth > 0 || !changedInBatch)
            {
                return;
            }
            changedInBatch = false;
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        class Batch : IDisposable
        {
            BatchingObservableCollection<T> owner;

            public Batch(BatchingObservableCollection<T> owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                owner?.EndBatch();
                // Clearing the owner makes a second Dispose of the same handle do nothing, so the
                // depth never drops twice for it.
                owner = null;
            }
        }
    }
}
