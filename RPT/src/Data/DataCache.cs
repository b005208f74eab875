using Core.Proxy;
using RPT.Utils;
using System;
using System.Data;
using System.Diagnostics;

namespace RPT.Data
{
    /// <summary>
    /// 预先加载数据
    /// </summary>
    public class DataCache
    {
        /// <summary>
        /// Receives the Start, Success or Failed, and Finish events of each load.
        /// </summary>
        public static Action<LoadingEvent> LogHandler { get; set; }
        /// <summary>
        /// 角色
        /// </summary>
        public static DataTable Role { get; private set; }

        /// <summary>
        /// Events are dropped while no handler is set.
        /// </summary>
        private static void Info(LoadingEvent e)
        {
            if (LogHandler != null && e != null)
                LogHandler(e);
        }

        /// <summary>
        /// 读取角色信息
        /// </summary>
        public static DataTable LoadRole(object state = null)
        {
            // On failure it returns null and the cached table keeps its earlier value.
            var sw = new Stopwatch();
            sw.Start();
            string title = Language.Get("Lang.Role");
            string selecte = @"
            select t.id,
                    t.name,
                    t.description,
                    t.permission,
                    t.create_user,
                    t.create_date,
                    t.modify_user,
                    t.modify_date,
                    t.status
                from t_role t where status = 1 order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')";
            Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Start));
            try
            {
                Role = DataRequest.Query(selecte, DataColumnUtils.IsSelectedDefaultFalse);
                Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Success));
                return Role;
            }
            catch (Exception e)
            {
                Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Failed, e.Message));
                return null;
            }
            finally
            {
                sw.Stop();
                Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Finish, sw.ElapsedMilliseconds));
            }
        }
    }
}
