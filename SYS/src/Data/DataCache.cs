/*
 * Holds shared, process-wide DataTables of reference data and fills some of them from the
 * database. Load queues the role, organization, user and client loaders on the thread pool and
 * returns at once, so those static tables stay null until each background query finishes. Each
 * loader can also be called directly: it times the query, reports Start, then Success or Failed,
 * then Finish through LogHandler, and on success stores the result in its static property.
 * DynamicDataProvider takes a cached table when one is present and otherwise calls the loader
 * itself.
 */
using Core.Proxy;
using SYS.Utils;
using System;
using System.Data;
using System.Diagnostics;
using System.Threading;

namespace SYS.Data
{
    /// <summary>
    /// 预先加载数据
    /// </summary>
    public class DataCache
    {
        /// <summary>
        /// Receives the progress events from every loader; while it is null the events are dropped.
        /// Handlers run on whichever thread performs the load, which after Load is a thread-pool
        /// thread, so a UI subscriber may need to marshal back to its dispatcher.
        /// </summary>
        public static Action<LoadingEvent> LogHandler { get; set; }
        /// <summary>
        /// 费用模板
        /// </summary>
        public static DataTable ExpressModel { get; private set; }
        /// <summary>
        /// 角色
        /// </summary>
        public static DataTable Role { get; private set; }
        /// <summary>
        /// 组织
        /// </summary>
        public static DataTable Organization { get; private set; }
        /// <summary>
        /// 服务供应商
        /// </summary>
        public static DataTable ServiceProvider { get; private set; }
        /// <summary>
        /// 服务类别
        /// </summary>
        public static DataTable ServiceType { get; private set; }
        /// <summary>
        /// 补货类别
        /// </summary>
        public static DataTable ReplenishmentType { get; private set; }
        /// <summary>
        /// 分拣规则
        /// </summary>
        public static DataTable SortingRule { get; private set; }
        /// <summary>
        /// 批发价
        /// </summary>
        public static DataTable Price { get; private set; }
        /// <summary>
        /// 服务商费用
        /// </summary>
        public static DataTable SupplierCost { get; private set; }
        /// <summary>
        /// 物流轨迹网络
        /// </summary>
        public static DataTable TrackingNetwork { get; private set; }
        /// <summary>
        /// 币种
        /// </summary>
        public static DataTable Currency { get; private set; }
        /// <summary>
        /// 日程
        /// </summary>
        public static DataTable Schedule { get; private set; }
        /// <summary>
        /// 用户
        /// </summary>
        public static DataTable User { get; private set; }
        /// <summary>
        /// 客户
        /// </summary>
        public static DataTable Client { get; private set; }
        /// <summary>
        /// 目的地
        /// </summary>
        public static DataTable Destination { get; private set; }
        /// <summary>
        /// 透跟踪 配置
        /// </summary>
        public System.Collections.Generic.List<SYS.Models.StringEntry> TrackingConfig { get; private set; }
        /// <summary>
        /// 跟踪面单号码对应服务商
        /// </summary>
        public static System.Collections.Generic.List<SYS.Models.ServiceProviderConnectionMessage> ConnectedServiceProvider { get; private set; }
        /// <summary>
        /// 面单号对应的跟踪网点
        /// </summary>
        public static DataTable ConnectedTrackNetwrok { get; private set; }
        /// <summary>
        /// 快递模板分类
        /// </summary>
        public static DataTable ExpressModelGroup { get; private set; }
        /// <summary>
        /// 物流轨迹
        /// </summary>
        public static DataTable OrderTrack { get; private set; }

        /// <summary>
        /// Starts the four loads without waiting for them; the order in which the tables become
        /// available is not fixed, so callers must not assume any table is set when this returns.
        /// </summary>
        public static void Load()
        {
            // These calls change the limits of the process-wide thread pool, so they affect all
            // pool work in the application, not only the loads queued below.
            ThreadPool.SetMinThreads(1, 1);
            ThreadPool.SetMaxThreads(3, 3);
            // Each lambda discards the loader's return value; the result reaches readers only
            // through the static property the loader sets.
            ThreadPool.QueueUserWorkItem(state =>
            {
                LoadRole();
            });
            ThreadPool.QueueUserWorkItem(state =>
            {
                LoadOrganization();
            });
            ThreadPool.QueueUserWorkItem(state =>
            {
                LoadUser();
            });
            ThreadPool.QueueUserWorkItem(state =>
            {
                LoadClient();
            });


            // Printed as soon as the work items are queued, typically before any of the queries
            // has completed.
            Console.WriteLine("主线程结束！");
        }

        /// <summary>
        /// Single funnel for progress reports; the null check on LogHandler lets loads run before
        /// anyone has subscribed.
        /// </summary>
        private static void Info(LoadingEvent e)
        {
            if (LogHandler != null && e != null)
                LogHandler(e);
        }

        /// <summary>
        /// 读取角色信息
        /// </summary>
        public static DataTable LoadRole(object state=null)
        {
            // Timing starts before the title lookup and query text, so the milliseconds in the
            // Finish event cover the whole method, not just the database call.
            var sw = new Stopwatch();
            sw.Start();
            // The localized title identifies this load in every event it raises, letting a
            // listener pair Start with its later Finish.
            string title = Language.Get("Lang.Role");
            // Only active roles (status 1) are read, ordered by Oracle NLSSORT with the Simplified
            // Chinese pinyin collation so names sort by pronunciation rather than by code point.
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
                // Role is replaced only on success; if the query throws, the property keeps
                // whatever table an earlier load left there, possibly null.
                Role = DataRequest.Query(selecte, DataColumnUtils.IsSelectedDefaultFalse);
                Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Success));
                return Role;
            }
            catch (Exception e)
            {
                // Failures are reported with the exception message and swallowed; the caller sees
                // only a null return.
                Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Failed, e.Message));
                return null;
            }
            finally
            {
                // The finally block makes Finish the last event on both paths, after Success or
                // Failed, carrying the elapsed time in milliseconds.
                sw.Stop();
                Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Finish, sw.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// 读取组织信息
        /// </summary>
        public static DataTable LoadOrganization(object state = null)
        {
            var sw = new Stopwatch();
            sw.Start();
            string title = Language.Get("Lang.Organization");
            // Only organizations with status 1 are kept; the type column read here is what
            // DynamicDataProvider.Site filters on.
            string selecte = @"
                select t.id,
                        t.name,
                        t.alias,
                        t.type,
                        t.address,
                        t.contact,
                        t.phone,
                        t.create_user,
                        t.create_date,
                        t.modify_user,
                        t.modify_date,
                        t.status,
                        t.memo
                    from t_organization t
                    where t.status = 1 order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')";
            Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Start));
            try
            {
                // A failed query leaves Organization at its previous value.
                Organization = DataRequest.Query(selecte, DataColumnUtils.IsSelectedDefaultFalse);
                Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Success));
                return Organization;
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

        /// <summary>
        /// 读取员工信息
        /// </summary>
        public static DataTable LoadUser(object state = null)
        {
            var sw = new Stopwatch();
            sw.Start();
            string title = Language.Get("Lang.User");
            // Unlike roles and organizations, users are read without any status filter, and only
            // four columns are selected.
            string selecte = @"select
                            u.id,
                            u.account,
                            u.name,
                            u.create_date
                            from t_user u
                            order by nlssort(u.name,'NLS_SORT=SCHINESE_PINYIN_M')";
            Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Start));
            try
            {
                User = DataRequest.Query(selecte, DataColumnUtils.IsSelectedDefaultFalse);
                Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Success));
                return User;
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

        /// <summary>
        /// 读取客户信息
        /// </summary>
        public static DataTable LoadClient(object state = null)
        {
            var sw = new Stopwatch();
            sw.Start();
            string title = Language.Get("Lang.Client");
            // Clients are limited to status 2 and to rows that have a name, so unnamed clients
            // never reach the cached table; sorting uses the same pinyin collation.
            string selecte = @"
                    select u.id,
                           u.name,
                           u.create_date,
                           u.manager_name,
                           u.email,
                           u.mobile_phone,
                           u.source,
                           u.type,
                           u.settlement_mode,
                           u.settler_name,
                           u.qq,
                           u.wechat,
                           u.msn,
                           u.skype,
                           u.telephone,
                           u.fax,
                           u.feature,
                           u.credit_status,
                           u.credit_limit,
                           u.paydays,
                           u.create_user,
                           u.modify_user,
                           u.modify_date,
                           u.status,
                           u.memo
                      from t_client u
                     where u.status = 2  and u.name is not null
                     order by nlssort(u.name,'NLS_SORT=SCHINESE_PINYIN_M')";
            Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Start));
            try
            {
                Client = DataRequest.Query(selecte, DataColumnUtils.IsSelectedDefaultFalse);
                Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Success));
                return Client;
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
