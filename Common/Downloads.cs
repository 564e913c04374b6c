/*
 * Add puts a record both in the grid's list and in a pending queue, and Start hands the queued
 * records to a background job. Each Start chains its batch onto the previous job, so batches run
 * one after another and never overlap. Each record's State moves from the queued text to the done
 * text or to the error message. Item raises PropertyChanged when State changes, so the read-only
 * grid updates while downloads run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Cardio.Common
{
    /// <summary>
    /// The downloads tab: queued records, fetched one after another off the UI thread and saved by
    /// Service.Download, each shown with its state.
    /// </summary>
    public class Downloads : UserControl
    {
        private readonly ObservableCollection<Item> items = new ObservableCollection<Item>();
        private readonly List<Item> queue = new List<Item>();
        private Task work = Task.CompletedTask;

        public Downloads()
        {
            Content = new DataGrid { ItemsSource = items, IsReadOnly = true };
        }

        public void Add(long id, string type)
        {
            Item item = new Item { Id = id, Type = type, State = "В очереди" };
            items.Add(item);
            queue.Add(item);
        }

        public void Start()
        {
            // Takes a snapshot and empties the queue, so records added while this batch runs wait
            // for the next Start.
            Item[] batch = queue.ToArray();
            queue.Clear();
            // Chaining on the previous task makes this batch start only after the earlier one
            // ends; TaskScheduler.Default runs it on the thread pool rather than the caller's
            // scheduler.
            work = work.ContinueWith(task =>
            {
                foreach (Item item in batch)
                {
                    // A failing download only marks its own record, and the loop goes on to the
                    // next one.
                    try
                    {
                        Service.Instance.Download(item.Id, item.Type);
                        item.State = "Готово";
                    }
                    catch (Exception ex)
                    {
                        item.State = ex.Message;
                    }
                }
            }, TaskScheduler.Default);
        }

        public class Item : INotifyPropertyChanged
        {
            private string state;

            public long Id { get; set; }
            public string Type { get; set; }

            public string State
            {
                get { return state; }
                set
                {
                    state = value;
                    // Without this event the grid would keep showing the old state.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
