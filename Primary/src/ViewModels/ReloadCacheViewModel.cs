/*
 * Reloads the shared data cache and lists its progress as one EventItem per loading step. Load
 * clears the list, routes DataCache log events to Log and runs DataCache.Load; Log adds a row for
 * each start event and updates the row with the same Id on success, failure or finish. Data is the
 * list the view binds to, and the static DataCache.LogHandler is the hook that connects the cache
 * to this list.
 */
using Core.Proxy;
using Primary.Data;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Primary.ViewModels
{
    public class ReloadCacheViewModel : NotificationObject
    {
        public DelegateCommand RunCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        private ObservableCollection<EventItem> _data = new ObservableCollection<EventItem>();
        public ReloadCacheViewModel()
        {
            RunCommand = new DelegateCommand(Load);
            CloseCommand = new DelegateCommand<Window>(Close);
        }
        public ObservableCollection<EventItem> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        public void Load()
        {
            // Rows from a previous run are removed first so later events only match Ids from this
            // run.
            this.Data.Clear();
            // Assigning the static handler replaces any earlier one, so events go to whichever
            // view model ran Load last.
            DataCache.LogHandler = new Action<LoadingEvent>(Log);
            DataCache.Load();
            // Data is still the same collection; the extra notification makes bindings re-read it
            // after loading.
            RaisePropertyChanged("Data");
        }
        public void Close(Window win)
        {
            win.Close();
        }
        private void Log(LoadingEvent e)
        {
            if (e.Type == LoadingEvent.LoadingEventType.Start)
            {
                // Invoke runs the add on the UI thread and waits for it, so the row exists before
                // any later event for the same Id is handled.
                Application.Current.Dispatcher.Invoke(()=> { this.Data.Add(new EventItem { Id = e.Id, Status = ">>" }); } );
            }
            else
            {
                // Only the first row with a matching Id is updated before the loop stops; an event
                // whose Id never had a start event changes nothing.
                foreach (var item in this.Data)
                {
                    if (item.Id == e.Id)
                    {
                        if (e.Type == LoadingEvent.LoadingEventType.Success)
                        {
                            item.IsSeccess = true;
                            item.Status = "✔";
                        }
                        else if (e.Type == LoadingEvent.LoadingEventType.Failed)
                        {
                            item.IsFailed = true;
                            item.Status = "✘";
                            item.Message = e.Message;
                        }
                        else if (e.Type == LoadingEvent.LoadingEventType.Finish)
                        {
                            // Finish marks the row done but leaves its status symbol as it was.
                            item.IsFinish = true;
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// One row of the progress list; the nullable flags start as null and Log only ever sets
        /// them to true.
        /// </summary>
        public class EventItem : NotificationObject
        {
            private string _id;
            private string _status;
            private bool? _isSuccess;
            private bool? _isFailed;
            private bool? _isFinish;
            private string _message;
            public string Id
            {
                get { return _id; }
                set
                {
                    _id = value;
                    RaisePropertyChanged("Id");
                }
            }
            public string Status
            {
                get { return _status; }
                set
                {
                    _status = value;
                    RaisePropertyChanged("Status");
                }
            }
            public bool? IsSeccess
            {
                get { return _isSuccess; }
                set
                {
                    _isSuccess = value;
                    RaisePropertyChanged("IsSeccess");
                }
            }
            public bool? IsFailed
            {
                get { return _isFailed; }
                set
                {
                    _isFailed = value;
                    RaisePropertyChanged("IsFailed");
                }
            }
            public bool? IsFinish
            {
                get { return _isFinish; }
                set
                {
                    _isFinish = value;
                    RaisePropertyChanged("IsFinish");
                }
            }
            public string Message
            {
                get { return _message; }
                set
                {
                    _message = value;
                    RaisePropertyChanged("Message");
                }
            }
        }
    }
}
