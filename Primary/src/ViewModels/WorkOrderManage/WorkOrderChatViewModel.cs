/*
 * Loads the message thread of one work order into a chat list when the bound ListBox fires its
 * loaded command. Each row carries the sender's name, the attachment name, visibility flags and a
 * read-status label, and the list then scrolls to the last message. WorkOrderID must be set before
 * that command fires, or nothing is loaded.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Data;
using System.Windows.Controls;
using Core.Proxy;
using Primary.Utils;

namespace Primary.ViewModels.WorkOrderManage
{
    public class WorkOrderChatViewModel : NotificationObject
    {

        #region 定义对象属性

        /// <summary>
        /// 当前工单ID
        /// </summary>
        private int? _workOrderID;

        /// <summary>
        /// 消息数据
        /// </summary>
        private DataTable _messageData;


        #endregion


        #region 定义命令

        /// <summary>
        /// 加载后触发
        /// </summary>
        public DelegateCommand<ListBox> LoadedCommand
        {
            get;
            private set;
        }

        #endregion


        #region 定义对象属性

        /// <summary>
        /// 当前工单ID
        /// </summary>
        public int? WorkOrderID
        {
            get { return _workOrderID; }

            set
            {
                _workOrderID = value;
                this.RaisePropertyChanged("WorkOrderID");
            }
        }


        /// <summary>
        /// 消息数据
        /// </summary>
        public DataTable MessageData
        {
            get { return _messageData; }

            set
            {
                _messageData = value;
                this.RaisePropertyChanged("MessageData");
            }
        }



        #endregion


        #region 定义构造函数
        public WorkOrderChatViewModel()
        {
            // The ListBox itself is the command parameter, so Load can select and scroll it after
            // the data is assigned.
            LoadedCommand = new DelegateCommand<ListBox>(Load);
        }
        #endregion 构造函数


        #region 定义方法


        /// <summary>
        /// 加载后触发
        /// </summary>
        /// <param name="box"></param>
        public void Load(ListBox box)
        {
            // The sender is the client when client_id is set, otherwise the user. Visibility and
            // MsgIsVisbility yield WPF Visibility names, so the view can hide the attachment or
            // the text part. A message with several attachments appears once per attachment.
            // Status 0 shows the unread label and any other status the read label.
            var sql = string.Format(@"SELECT m.content MESSAGE,
                                       a.file_id,
                                       m.id,
                                       (case
                                         when m.client_id is null then
                                          u.name 
                                         else
                                          c.name
                                       end) name,
                                       (case
                                         when a.msg_id is null then
                                          'Collapsed'
                                         else
                                          'Visible'
                                       end) Visibility,
                                      (case when m.content is null then 'Collapsed'
                                       else 'Visible' end) MsgIsVisbility,
                                       concat(a.name,a.type) info, 
                                       to_char(m.send_time,'yyyy-mm-dd hh24:mi:ss') TIME,
                                      decode(m.status,0,'未读','已读') msgstatus
                                  FROM t_work_order_msg m
                                  left join t_work_order_msg_att a
                                    on m.id = a.msg_id
                                  left join t_client c
                                    on m.client_id = c.auth_id
                                  left join t_user u
                                    on m.user_id = u.id
                                 where 1=1 and  m.work_order_id ={0} order by m.send_time 
                                ", WorkOrderID);
            // The SQL text is built before this check, but with no ID the method returns before it
            // is run, and MessageData keeps its previous table.
            if (!WorkOrderID.HasValue)  //判断当前工单ID有否值
            {
                return;
            }
            MessageData = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);

            if (MessageData != null)
            {
                // Rows come back in send-time order, so selecting the last index and scrolling to
                // it brings the newest message into view.
                box.SelectedIndex = box.Items.Count - 1;
                box.ScrollIntoView(box.SelectedItem);
            }
        }

        #endregion
    }
}
