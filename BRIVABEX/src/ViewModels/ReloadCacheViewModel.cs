/*
 * Shows the progress of a data cache reload. Load empties the list, registers Log as DataCache's
 * log handler and runs DataCache.Load. Log turns each loading event either into a new row in Data
 * or into an update of an existing row. A Loading event adds an EventItem for its id, and later
 * Success, Failed and Finish events with the same id change that item's status, flags and message,
 * which the view follows through property change notifications.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Newtonsoft.Json;
using BRIVABEX.Data;
using System.Windows.Threading;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

namespace BRIVABEX.ViewModels
{
    /// <summary> 重新加载数据缓存 </summary>
    public class ReloadCacheViewModel : NotificationObject
    {
        /// <summary> 运行命令对象 </summary>
        public DelegateCommand RunCommand { get; private set; }
        /// <summary> 关闭窗口命令对象 </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }

        /// <summary> 数据列表绑定数据 </summary>
        private ObservableCollection<EventItem> _data = new ObservableCollection<EventItem>();

        /// <summary> 构造函数 </summary>
        public ReloadCacheViewModel()
        {
            RunCommand = new DelegateCommand(Load);
            CloseCommand = new DelegateCommand<Window>(Close);
        }

        /// <summary> 数据列表 </summary>
        public ObservableCollection<EventItem> Data { get => _data; set { _data = value; RaisePropertyChanged("Data"); } }

        /// <summary> 加载数据 </summary>
        public void Load()
        {
            // Clearing first means each run shows only its own events. The handler is set before
            // Load so that events raised during Load reach Log.
            Data.Clear();
            DataCache.LogHandler = new Action<LoadingEvent>(Log);
            DataCache.Load();
            // Raised again after Load returns so that bindings refresh the whole list.
            RaisePropertyChanged("Data");
        }

        /// <summary> 关闭窗口 </summary>
        /// <param name="win"> 窗口对象 </param>
        public void Close(Window win)
        {
            win.Close();
        }

        /// <summary> 加载日志 </summary>
        /// <param name="e"> 加载事件 </param>
        private void Log(LoadingEvent e)
        {
            if (e.Type == LoadingEvent.LoadingEventType.Loading)
            {
                // The add goes through the application dispatcher, so the bound collection changes
                // on the UI thread even when the event comes from another thread.
                Application.Current.Dispatcher.Invoke(new Action(() => { Data.Add(new EventItem { Id = e.Id, Status = ">>" }); }));

            }
            else
            {
                // Only the first item with a matching id is updated. An event whose id had no
                // earlier Loading event changes nothing.
                foreach (var item in Data)
                {
                    if (item.Id == e.Id)
                    {
                        // Success shows ✔, Failed shows ✘ with the event message, and Finish only
                        // sets IsFinish, leaving the status as it was.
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
                            item.IsFinish = true;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary> 事件项类 </summary>
        public class EventItem : NotificationObject
        {
            /// <summary> 项编号 </summary>
            private string _id;

            /// <summary> 状态 </summary>
            private string _status;

            /// <summary> 是否成功 </summary>
            private bool? _isSuccess;

            /// <summary> 是否失败 </summary>
            private bool? _isFailed;

            /// <summary> 是否完成 </summary>
            private bool? _isFinish;

            /// <summary> 消息 </summary>
            private string _message;

            /// <summary> 项编号 </summary>
            public string Id { get => _id; set { _id = value; RaisePropertyChanged("Id"); } }

            /// <summary> 状态 </summary>
            public string Status { get => _status; set { _status = value; RaisePropertyChanged("Status"); } }

            /// <summary> 是否成功 </summary>
            public bool? IsSeccess { get => _isSuccess; set { _isSuccess = value; RaisePropertyChanged("IsSeccess"); } }

            /// <summary> 是否失败 </summary>
            public bool? IsFailed { get => _isFailed; set { _isFailed = value; RaisePropertyChanged("IsFailed"); } }

            /// <summary> 是否完成 </summary>
            public bool? IsFinish { get => _isFinish; set { _isFinish = value; RaisePropertyChanged("IsFinish"); } }

            /// <summary> 消息 </summary>
            public string Message { get => _message; set { _message = value; RaisePropertyChanged("Message"); } }
        }
    }
}
