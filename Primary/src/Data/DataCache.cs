/*
 * Reads eighteen lookup sets from the backend into static properties and reports each read to a
 * listener. Load queues one thread-pool work item per Load* method. Each Load* hands a title, its
 * SQL and a setter to Query, which calls Run, and Run raises Start, then Success or Failed, then
 * Finish through Info. The properties are replaced only by those setters, so any single Load* can
 * be called again on its own to refresh one set. No lock is taken and Load does not wait, so the
 * sets fill in any order.
 */
using Core.Proxy;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Threading;

namespace Primary.Data
{
    /// <summary>
    /// 预先加载数据: the lookup tables DynamicDataProvider serves, read from the backend and kept
    /// for the session. Each Load* reads its table again and keeps it; Load queues them all and
    /// reports each through LogHandler (the reload-cache window shows them).
    /// </summary>
    public class DataCache
    {
        /// <summary>
        /// Invoked from the thread-pool threads that Load starts, so a handler that touches the UI
        /// must dispatch to the UI thread itself.
        /// </summary>
        public static Action<LoadingEvent> LogHandler { get; set; }

        /// <summary>
        /// Each property is replaced as a whole by its loader's setter, so a caller that already
        /// holds a table keeps the old instance after a reload.
        /// </summary>
        public static DataTable ExpressModel { get; private set; }
        public static DataTable Role { get; private set; }
        public static DataTable Organization { get; private set; }
        public static DataTable ServiceProvider { get; private set; }
        public static DataTable ReplenishmentType { get; private set; }
        public static DataTable ServiceType { get; private set; }
        public static DataTable SortingRule { get; private set; }
        public static DataTable Price { get; private set; }
        public static DataTable SupplierCost { get; private set; }
        public static DataTable Currency { get; private set; }
        public static DataTable Schedule { get; private set; }
        public static DataTable User { get; private set; }
        public static DataTable Client { get; private set; }
        public static DataTable ConnectedTrackNetwrok { get; private set; }
        public static DataTable ExpressModelGroup { get; private set; }
        public static DataTable Destination { get; private set; }
        public static DataTable OrderTrack { get; private set; }
        /// <summary>
        /// The only cached value that is not a DataTable. It is filled by
        /// LoadConnectedServiceProvider from JSON, not from rows.
        /// </summary>
        public static List<ServiceProviderConnectionMessage> ConnectedServiceProvider { get; private set; }

        /// <summary>
        /// Queues every load and returns at once. Until each one finishes, its property keeps its
        /// earlier value (null before the first load), so DynamicDataProvider loads directly when
        /// it finds null.
        /// </summary>
        public static void Load()
        {
            // One entry per cached property, eighteen in all. The lambdas discard the returned
            // value, since each load stores its result through its own setter.
            var loads = new Action[]
            {
                () => LoadExpressModel(), () => LoadRole(), () => LoadOrganization(), () => LoadServiceProvider(),
                () => LoadReplenishmentType(), () => LoadServiceType(), () => LoadSortingRule(), () => LoadPrice(),
                () => LoadSupplierCost(), () => LoadCurrency(), () => LoadSchedule(), () => LoadUser(),
                () => LoadClient(), () => LoadConnectedTrackNetwrok(), () => LoadExpressModelGroup(),
                () => LoadDestination(), () => LoadOrderTrack(), () => LoadConnectedServiceProvider(),
            };
            foreach (var load in loads)
            {
                // Each foreach iteration captures its own load variable, so every work item runs a
                // different loader. Several can run at once, and their events reach LogHandler
                // interleaved.
                ThreadPool.QueueUserWorkItem(state => load());
            }
        }

        private static void Info(LoadingEvent e)
        {
            // With no handler attached, the events are simply dropped and the loads still run.
            if (LogHandler != null && e != null)
                LogHandler(e);
        }

        /// <summary>
        /// Runs one load with its Start, Success or Failed, and Finish events. On failure it
        /// returns the default and the cached value keeps its earlier content.
        /// </summary>
        private static T Run<T>(string title, Func<T> query, Action<T> keep)
        {
            var sw = new Stopwatch();
            // The stopwatch starts before the Start event, so the Finish time includes the time
            // spent in the handler.
            sw.Start();
            Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Start));
            try
            {
                T result = query();
                // keep runs only after query returns without throwing, and it stores whatever
                // query returned, including null.
                keep(result);
                Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Success));
                return result;
            }
            catch (Exception e)
            {
                // Only the exception's message travels with the Failed event. The exception itself
                // is not rethrown, so a caller of Load* sees the default value (null for these
                // types).
                Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Failed, e.Message));
                return default(T);
            }
            finally
            {
                sw.Stop();
                // Finish is raised in finally, so every load ends with it: Start, Success, Finish
                // on success, and Start, Failed, Finish on failure.
                Info(new LoadingEvent(title, LoadingEvent.LoadingEventType.Finish, sw.ElapsedMilliseconds));
            }
        }

        private static DataTable Query(string title, string sql, Action<DataTable> keep)
        {
            // Every cached table goes through this one call with the same
            // DataColumnUtils.IsSelectedDefaultFalse argument, so a change to it affects all of
            // them.
            return Run(title, () => DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse), keep);
        }

        public static DataTable LoadExpressModel(object state = null)
        {
            // The title shown in the events comes from the language resources. nlssort with
            // SCHINESE_PINYIN_M is an Oracle linguistic sort, so this list and most of the others
            // are ordered by the pinyin of their names.
            return Query(Language.Get("Lang.ExpressModel"), @"select t.id, t.code, t.name, t.status from t_express_model t order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')", t => ExpressModel = t);
        }

        public static DataTable LoadRole(object state = null)
        {
            // Only roles with status 1 are cached.
            return Query(Language.Get("Lang.Role"), @"select t.id, t.name, t.description, t.permission, t.create_user, t.create_date, t.modify_user, t.modify_date, t.status from t_role t where status = 1 order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')", t => Role = t);
        }

        public static DataTable LoadOrganization(object state = null)
        {
            // Only organizations with status 1 are cached.
            return Query(Language.Get("Lang.Organization"), @"select t.id, t.name, t.alias, t.type, t.address, t.contact, t.phone, t.create_user, t.create_date, t.modify_user, t.modify_date, t.status, t.memo from t_organization t where t.status = 1 order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')", t => Organization = t);
        }

        public static DataTable LoadServiceProvider(object state = null)
        {
            // cooperation_status is aliased as status, so this table has a STATUS column like the
            // others.
            return Query(Language.Get("Lang.ServiceProvider"), @"select t.id, t.name, t.address, t.contact, t.phone, t.account, t.cooperation_status as status, t.memo from t_service_provider t order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')", t => ServiceProvider = t);
        }

        public static DataTable LoadReplenishmentType(object state = null)
        {
            // A single TYPE column holding the distinct non-null types found in t_charge; there is
            // no id.
            return Query(Language.Get("Lang.ReplenishmentType"), @"select distinct t.type from t_charge t where t.type is not null", t => ReplenishmentType = t);
        }

        public static DataTable LoadServiceType(object state = null)
        {
            return Query(Language.Get("Lang.ServiceType"), @"select t.id, t.name, t.create_user, t.create_date, t.modify_user, t.modify_date, t.status, t.memo, t.api_code from t_service_type t order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')", t => ServiceType = t);
        }

        public static DataTable LoadSortingRule(object state = null)
        {
            return Query(Language.Get("Lang.SortingRule"), @"select t.id, t.name, t.description, t.rule, t.create_user, t.create_date, t.modify_user, t.modify_date from t_sorting_rule t order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')", t => SortingRule = t);
        }

        public static DataTable LoadPrice(object state = null)
        {
            // Price and SupplierCost both read t_price with the same columns; type 1 rows go here
            // and type 2 rows go to SupplierCost.
            return Query(Language.Get("Lang.Price"), @"select t.id, t.name, t.customs_fee, t.fuel_fee, t.discount, t.create_user, t.create_date, t.modify_user, t.modify_date, t.status, t.memo from t_price t where t.type = 1 order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')", t => Price = t);
        }

        public static DataTable LoadSupplierCost(object state = null)
        {
            return Query(Language.Get("Lang.SupplierCost"), @"select t.id, t.name, t.customs_fee, t.fuel_fee, t.discount, t.create_user, t.create_date, t.modify_user, t.modify_date, t.status, t.memo from t_price t where t.type = 2 order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')", t => SupplierCost = t);
        }

        public static DataTable LoadCurrency(object state = null)
        {
            // There is no id column; rows are keyed by name and ordered by it.
            return Query(Language.Get("Lang.Currency"), @"select t.name, t.exchange_rate from t_currency t order by t.name", t => Currency = t);
        }

        public static DataTable LoadSchedule(object state = null)
        {
            // Keeps the t_config rows whose key starts with "schedule.", as KEY and VALUE pairs
            // ordered by key.
            return Query(Language.Get("Lang.Schedule"), @"select t.key, t.value from t_config t where t.key like 'schedule.%' order by t.key", t => Schedule = t);
        }

        public static DataTable LoadUser(object state = null)
        {
            // Every user row is read, with no status filter.
            return Query(Language.Get("Lang.User"), @"select u.id, u.account, u.name, u.create_date from t_user u order by nlssort(u.name,'NLS_SORT=SCHINESE_PINYIN_M')", t => User = t);
        }

        public static DataTable LoadClient(object state = null)
        {
            // Only clients with status 2 and a non-null name are cached.
            return Query(Language.Get("Lang.Client"), @"select u.id, u.name, u.create_date, u.manager_name, u.email, u.mobile_phone from t_client u where u.status = 2 and u.name is not null order by nlssort(u.name,'NLS_SORT=SCHINESE_PINYIN_M')", t => Client = t);
        }

        /// <summary>
        /// The tracking networks the picker offers; it ticks rows through IsSelected and shows
        /// NAME and WEBSITE.
        /// </summary>
        public static DataTable LoadConnectedTrackNetwrok(object state = null)
        {
            return Query(Language.Get("Lang.TrackNetwork"), @"select t.name, t.website from t_tracking_network t order by t.name", t => ConnectedTrackNetwrok = t);
        }

        public static DataTable LoadExpressModelGroup(object state = null)
        {
            // The group names are aliased as name, so the table has a single NAME column with one
            // row per distinct group.
            return Query(Language.Get("Lang.ExpressModelGroup"), @"select distinct t.express_model_group as name from t_express_model t where t.express_model_group is not null order by t.express_model_group", t => ExpressModelGroup = t);
        }

        public static DataTable LoadDestination(object state = null)
        {
            // Ordered by code rather than by name.
            return Query(Language.Get("Lang.Destination"), @"select t.id, t.name, t.postcode_expression, t.phone_expression, t.code, t.alias from t_des t order by t.code", t => Destination = t);
        }

        public static DataTable LoadOrderTrack(object state = null)
        {
            // Newest configuration first, by create_date.
            return Query(Language.Get("Lang.OrderTrack"), @"select t.id, t.code, t.name, t.alias, t.tracking_status from t_tracking_config t order by t.create_date desc", t => OrderTrack = t);
        }

        /// <summary>
        /// The connected service-provider interfaces: the t_config value of
        /// serviceProvider.connected, a JSON list of [{"Name":..,"PropertyList":[{"Name":..}]}].
        /// </summary>
        public static List<ServiceProviderConnectionMessage> LoadConnectedServiceProvider(object state = null)
        {
            return Run(Language.Get("Lang.ServiceProviderConnection"), () =>
            {
                // The key is passed as a bound parameter for the ? placeholder, not written into
                // the SQL text.
                string json = DataRequest.QueryOne<string>("select t.value from t_config t where t.key = ?", new object[] { "serviceProvider.connected" });
                // A missing or empty value gives an empty list. Malformed JSON throws inside Run,
                // which reports Failed and leaves the earlier list in place.
                return string.IsNullOrEmpty(json)
                    ? new List<ServiceProviderConnectionMessage>()
                    : JsonConvert.DeserializeObject<List<ServiceProviderConnectionMessage>>(json);
            }, l => ConnectedServiceProvider = l);
        }
    }
}
