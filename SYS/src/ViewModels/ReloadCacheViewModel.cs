/*
 * Shows the progress of a cache reload as a list with one row per started step. RunCommand runs
 * Load, which clears the list, points DataCache.LogHandler at Log and calls DataCache.Load. Each
 * event passed to Log either adds a row (Start) or updates the row with the same Id. The view
 * binds Data, and each row raises change notifications, so status marks, outcome flags and
 * messages appear as they are set. CloseCommand closes the window passed in as the command
 * parameter.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using SYS.Data;
using System.Collections.ObjectModel;
using System.Windows;

namespace SYS.ViewModels
{
    public class ReloadCacheViewModel : NotificationObject
    {
        /// <summary>
        /// One row of the list, keyed by Id. The three nullable flags start as null and Log only
        /// ever sets them to true, so a row that gets no outcome event keeps null in all three.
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
                set { _id = value; RaisePropertyChanged("Id"); }
            }
            public string Status
            {
                get { return _status; }
                set { _status = value; RaisePropertyChanged("Status"); }
            }
            public bool? IsSeccess
            {
                get { return _isSuccess; }
                set { _isSuccess = value; RaisePropertyChanged("IsSeccess"); }
            }
            public bool? IsFailed
            {
                get { return _isFailed; }
                set { _isFailed = value; RaisePropertyChanged("IsFailed"); }
            }
            public bool? IsFinish
            {
                get { return _isFinish; }
                set { _isFinish = value; RaisePropertyChanged("IsFinish"); }
            }
            public string Message
            {
                get { return _message; }
                set { _message = value; RaisePropertyChanged("Message"); }
            }
        }

        public DelegateCommand RunCommand { get; private set; }

        /// <summary>
        /// The window to close comes in as the command parameter, so the view must pass the window
        /// itself.
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }

        private ObservableCollection<EventItem> _data = new ObservableCollection<EventItem>();

        public ReloadCacheViewModel()
        {
            this.RunCommand = new DelegateCommand(this.Load);
            this.CloseCommand = new DelegateCommand<Window>(this.Close);
        }

        public ObservableCollection<EventItem> Data
        {
            get { return _data; }
            set { _data = value; this.RaisePropertyChanged("Data"); }
        }
        /// <summary>
        /// Clearing first means a second run does not match its events against rows of the last
        /// run, since Log updates the first row it finds with a given Id.
        /// </summary>
        public void Load()
        {
            Data.Clear();
            DataCache.LogHandler = Log;
            DataCache.Load();
            // Data is reported as changed after Load returns; this refreshes bindings on the whole
            // collection even though the collection instance stays the same.
            this.RaisePropertyChanged("Data");
        }
        public void Close(Window win)
        {
            win.Close();
        }
        private void Log(LoadingEvent e)
        {
            if (e.Type == LoadingEvent.LoadingEventType.Start)
            {
                // Start events are added to the bound collection on the UI thread, because an
                // ObservableCollection bound to a view must not be changed from other threads.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Data.Add(new EventItem { Id = e.Id, Status = ">>" });
                });
            }
            else
            {
                // Later events update the first item that matches the id. An event whose Start was
                // never seen is ignored, and an event of any other type stops at its first match
                // without changing it.
                foreach (var item in Data)
                {
                    if (item.Id == e.Id)
                    {
                        // Success and Failed each set their flag and replace the ">>" status with
                        // a mark, and Failed also keeps the event's message. Finish only sets
                        // IsFinish and leaves Status as it was.
                        if (e.Type == LoadingEvent.LoadingEventType.Success)
                        {
                            item.IsSeccess = true;
                            item.Status = "✔";
                            break;
                        }
                        else if (e.Type == LoadingEvent.LoadingEventType.Failed)
                        {
                            item.IsFailed = true;
                            item.Status = "✘";
                            item.Message = e.Message;
                            break;
                        }
                        else if (e.Type == LoadingEvent.LoadingEventType.Finish)
                        {
                            item.IsFinish = true;
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }
    }
}
