using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZenraTro.Helpers
{
    /// <summary>
    /// An ObservableCollection that adds many items with one change notification.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            CheckReentrancy();
            var start = Count;
            var items = collection.ToList();
            foreach (var item in items)
                Items.Add(item);

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(notificationMode == NotifyCollectionChangedAction.Add
                ? new NotifyCollectionChangedEventArgs(notificationMode, items, start)
                : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    /// <summary>
    /// A group of items under a key, for grouped lists.
    /// </summary>
    public class Grouping<TKey, T> : ObservableCollection<T>
    {
        public Grouping(TKey key, IEnumerable<T> items) : base(items)
        {
            Key = key;
        }

        public TKey Key { get; }
    }

    public static class DeviceHelper
    {
        public static Task RunOnMainThreadAsync(Func<Task> action) => Device.InvokeOnMainThreadAsync(action);
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the task without waiting for it; a failure is logged, not thrown.
        /// </summary>
        public static async void RunForget(this Task task)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }
    }
}
