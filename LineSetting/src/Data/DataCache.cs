/*
 * Holds the lookup tables of the line-setting screens in static properties, one per query, shared
 * by every reader. Each Load* method runs its fixed SQL, stores the result in its property and
 * returns it, so a property stays null until its loader first runs. Most loaders go through Load,
 * which turns any query exception into null and stores that null. A cached read after such a
 * failure therefore finds null and loads again. LoadConnectedTrackNetwrok and
 * LoadConnectedServiceProvider catch failures themselves and return null before assigning, which
 * leaves their earlier value in place.
 */
using System.Collections.Generic;
using System.Data;
using Core.Proxy;
using LineSetting.Models;
using LineSetting.Utils;
using Newtonsoft.Json;

namespace LineSetting.Data
{
    /// <summary>
    /// 预先加载数据：DynamicDataProvider 先读这里的表，表为 null 时调用 Load* 重新读取。
    /// Load* 读取失败时返回 null，已缓存的表保持原值。
    /// </summary>
    public class DataCache
    {
        /// <summary>
        /// 快递模板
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
        /// 服务商
        /// </summary>
        public static DataTable ServiceProvider { get; private set; }

        /// <summary>
        /// 补款类别
        /// </summary>
        public static DataTable ReplenishmentType { get; private set; }

        /// <summary>
        /// 服务方式
        /// </summary>
        public static DataTable ServiceType { get; private set; }

        /// <summary>
        /// 分拣规则
        /// </summary>
        public static DataTable SortingRule { get; private set; }

        /// <summary>
        /// 报价表（t_price 中 type 为 1）
        /// </summary>
        public static DataTable Price { get; private set; }

        /// <summary>
        /// 成本表（t_price 中 type 为 2）
        /// </summary>
        public static DataTable SupplierCost { get; private set; }

        /// <summary>
        /// 币种
        /// </summary>
        public static DataTable Currency { get; private set; }

        /// <summary>
        /// 定时任务配置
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
        /// 面单号对应的跟踪网点
        /// </summary>
        public static DataTable ConnectedTrackNetwrok { get; private set; }

        /// <summary>
        /// 快递模板分类
        /// </summary>
        public static DataTable ExpressModelGroup { get; private set; }

        /// <summary>
        /// 目的地
        /// </summary>
        public static DataTable Destination { get; private set; }

        /// <summary>
        /// 物流轨迹
        /// </summary>
        public static DataTable OrderTrack { get; private set; }

        /// <summary>
        /// 跟踪面单号码对应服务商（服务商接口及其连接参数）
        /// </summary>
        public static List<ServiceProviderConnectionMessage> ConnectedServiceProvider { get; private set; }

        /// <summary>
        /// Any exception from the query is swallowed and reported as null, so a null result can
        /// mean a failed query.
        /// </summary>
        private static DataTable Load(string sql)
        {
            try
            {
                return DataRequest.Query(sql);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public static DataTable LoadExpressModel()
        {
            // Ordering by nlssort with SCHINESE_PINYIN_M sorts names by their pinyin rather than
            // by raw character codes. The other name-ordered loaders use the same clause.
            ExpressModel = Load(@"select t.id, t.code, t.name, t.status from t_express_model t order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')");
            return ExpressModel;
        }

        public static DataTable LoadRole()
        {
            // Only roles with status 1 are loaded.
            Role = Load(@"select t.id, t.name, t.description, t.permission, t.create_user, t.create_date, t.modify_user, t.modify_date, t.status from t_role t where status = 1 order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')");
            return Role;
        }

        public static DataTable LoadOrganization()
        {
            // Only organizations with status 1 are loaded. DynamicDataProvider.Site later keeps
            // those whose TYPE is 3.
            Organization = Load(@"select t.id, t.name, t.alias, t.type, t.address, t.contact, t.phone, t.create_user, t.create_date, t.modify_user, t.modify_date, t.status, t.memo from t_organization t where t.status = 1 order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')");
            return Organization;
        }

        public static DataTable LoadServiceProvider()
        {
            // cooperation_status is aliased to status, so readers fetch it under STATUS like the
            // status of the other tables.
            ServiceProvider = Load(@"select t.id, t.name, t.address, t.contact, t.phone, t.account, t.cooperation_status as status, t.memo from t_service_provider t order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')");
            return ServiceProvider;
        }

        public static DataTable LoadReplenishmentType()
        {
            // There is no order by clause, so the distinct types come in whatever order the
            // database returns. Rows with a null type are left out.
            ReplenishmentType = Load(@"select distinct t.type from t_charge t where t.type is not null");
            return ReplenishmentType;
        }

        public static DataTable LoadServiceType()
        {
            ServiceType = Load(@"select t.id, t.name, t.create_user, t.create_date, t.modify_user, t.modify_date, t.status, t.memo, t.api_code from t_service_type t order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')");
            return ServiceType;
        }

        public static DataTable LoadSortingRule()
        {
            SortingRule = Load(@"select t.id, t.name, t.description, t.rule, t.create_user, t.create_date, t.modify_user, t.modify_date from t_sorting_rule t order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')");
            return SortingRule;
        }

        public static DataTable LoadPrice()
        {
            // Price and SupplierCost select the same columns and differ only in the type filter,
            // so both map onto one model.
            Price = Load(@"select t.id, t.name, t.customs_fee, t.fuel_fee, t.discount, t.create_user, t.create_date, t.modify_user, t.modify_date, t.status, t.memo from t_price t where t.type = 1 order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')");
            return Price;
        }

        public static DataTable LoadSupplierCost()
        {
            SupplierCost = Load(@"select t.id, t.name, t.customs_fee, t.fuel_fee, t.discount, t.create_user, t.create_date, t.modify_user, t.modify_date, t.status, t.memo from t_price t where t.type = 2 order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')");
            return SupplierCost;
        }

        public static DataTable LoadCurrency()
        {
            Currency = Load(@"select t.name, t.exchange_rate from t_currency t order by t.name");
            return Currency;
        }

        public static DataTable LoadSchedule()
        {
            // The like pattern keeps keys beginning with "schedule.", such as "schedule.x". Key
            // and value are the only columns.
            Schedule = Load(@"select t.key, t.value from t_config t where t.key like 'schedule.%' order by t.key");
            return Schedule;
        }

        public static DataTable LoadUser()
        {
            User = Load(@"select u.id, u.account, u.name, u.create_date from t_user u order by nlssort(u.name,'NLS_SORT=SCHINESE_PINYIN_M')");
            return User;
        }

        public static DataTable LoadClient()
        {
            // Only clients with status 2 and a non-null name are loaded.
            Client = Load(@"select u.id, u.name, u.create_date, u.manager_name, u.email, u.mobile_phone from t_client u where u.status = 2 and u.name is not null order by nlssort(u.name,'NLS_SORT=SCHINESE_PINYIN_M')");
            return Client;
        }

        public static DataTable LoadConnectedTrackNetwrok()
        {
            // The network picker ticks rows through IsSelected and shows NAME and WEBSITE.
            try
            {
                // This calls DataRequest.Query directly with a column option rather than going
                // through Load. An exception skips the assignment, so a table loaded earlier stays
                // cached while the caller receives null.
                ConnectedTrackNetwrok = DataRequest.Query(@"select t.name, t.website from t_tracking_network t order by t.name", DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (System.Exception)
            {
                return null;
            }
            return ConnectedTrackNetwrok;
        }

        public static DataTable LoadExpressModelGroup()
        {
            // The group column is aliased to name, so readers take the groups from NAME like other
            // single-name lists. Null groups are dropped, and each group appears once.
            ExpressModelGroup = Load(@"select distinct t.express_model_group as name from t_express_model t where t.express_model_group is not null order by t.express_model_group");
            return ExpressModelGroup;
        }

        public static DataTable LoadDestination()
        {
            // Destinations are ordered by code rather than by name.
            Destination = Load(@"select t.id, t.name, t.postcode_expression, t.phone_expression, t.code, t.alias from t_des t order by t.code");
            return Destination;
        }

        public static DataTable LoadOrderTrack()
        {
            // Newest configurations come first, the same order that OrderTracksList uses in its
            // own query.
            OrderTrack = Load(@"select t.id, t.code, t.name, t.alias, t.tracking_status from t_tracking_config t order by t.create_date desc");
            return OrderTrack;
        }

        /// <summary>
        /// 对接的服务商接口：t_config 中 key 为 serviceProvider.connected 的值，
        /// 是一个 [{"Name":..,"PropertyList":[{"Name":..}]}] 形式的 JSON 列表
        /// </summary>
        public static List<ServiceProviderConnectionMessage> LoadConnectedServiceProvider()
        {
            try
            {
                // The key is passed as a parameter value rather than spliced into the SQL text.
                string json = DataRequest.QueryOne<string>("select t.value from t_config t where t.key = ?", new object[] { "serviceProvider.connected" });
                // A missing or empty value yields an empty list rather than null, so a missing
                // setting is not mistaken for a failed read. An exception returns null before this
                // assignment, leaving any earlier list cached.
                ConnectedServiceProvider = string.IsNullOrEmpty(json)
                    ? new List<ServiceProviderConnectionMessage>()
                    : JsonConvert.DeserializeObject<List<ServiceProviderConnectionMessage>>(json);
                return ConnectedServiceProvider;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
