/*
 * Turns lookup data into model lists or DataTables, with one read-only property per kind of data.
 * Most getters follow one path. When Cache is true they first take the table held in DataCache,
 * and they fall back to the matching DataCache.Load method when that gives null. Most of them then
 * map each row's upper-case columns to a model through Converter.Convert and, when Optional is
 * true, insert a localized "none" entry at index 0. A few getters query the database through
 * DataRequest on every read instead, and some return fixed lists built only from Language
 * resources. Cache and Optional are the only state; set them before reading a property, because
 * each getter checks them at the moment it is read.
 */
using Core.Proxy;
using Primary.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Primary.Data
{
    /// <summary>
    /// 统一动态数据提供者
    /// </summary>
    public partial class DynamicDataProvider
    {
        /// <summary>
        /// With no argument, Cache and Optional both stay false. The cache-backed getters then
        /// always call their DataCache.Load method, and the getters that honour Optional add no
        /// "none" entry. Site builds its inner provider this way.
        /// </summary>
        public DynamicDataProvider()
        {
        }

        /// <param name="option">是否携带“空”选项</param>
        public DynamicDataProvider(bool option)
        {
            // Only Optional is set here. Cache stays false unless a caller assigns it afterwards,
            // so a provider built with this constructor still reloads through DataCache on each
            // read.
            this.Optional = option;
        }

        /// <summary>
        /// 是否缓存
        /// </summary>
        public Boolean Cache { set; get; }

        /// <summary>
        /// 是否携带“空”选项
        /// </summary>
        public Boolean Optional { set; get; }
        
        /// <summary>
        /// 费用类型（控制用）
        /// </summary>
        public List<ExpressModel> CostLableType
        {
            // Reads the distinct non-null mark values from t_merged_cost straight from the
            // database on each read. Neither Cache nor Optional is consulted, so no "none" entry
            // is ever added here.
            get
            {
                DataTable dataTable = new DataTable();
                String sql = string.Format("SELECT distinct m.mark FROM t_merged_cost m where m.mark is not null");
                dataTable = DataRequest.Query(sql);
                // A null query result is passed on as null rather than as an empty list, so code
                // reading this property has to handle null.
                if (dataTable == null)
                {
                    return null;
                }
                var models = new Models.ExpressModel[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // The SQL selects a lower-case mark column while the lookup uses "MARK".
                    // DataTable column lookup falls back to a case-insensitive match, so the names
                    // still line up. Each distinct mark gives one model holding only Name.
                    models[i] = new Models.ExpressModel
                    {
                        Name = Converter.Convert<String>(dataTable.Rows[i]["MARK"])
                    };
                }
                var list = models.ToList();

                return list;
            }
        }
        public List<ExpressModel> CostModel
        {
            // Builds the list from one comma-separated setting. The value under key 'cost.type' in
            // t_config is split on commas, and each piece becomes a row of a temporary one-column
            // table. Each of those rows then becomes a model with only Name set. Cache and
            // Optional are not consulted.
            get
            {
                DataTable dataTable = null;
                string sql = string.Format("select t.value from t_config t where t.key='cost.type'");
                string value = DataRequest.QueryOne<String>(sql);
                // Pieces are not trimmed and empty pieces are kept. For example, "Air, Sea,,"
                // splits into four names: "Air", " Sea", "" and "". A value without any comma
                // gives a single entry holding the whole value.
                string[] ss = value.Split(',');

                dataTable = new DataTable();
                // The column is created as "Name" and read back below as "NAME". The
                // case-insensitive column lookup of DataTable makes both refer to the same column.
                dataTable.Columns.Add("Name", typeof(string));
                foreach (var item in ss)
                {
                    DataRow dr = dataTable.NewRow();
                    dr["Name"] = Converter.Convert<String>(item);
                    dataTable.Rows.Add(dr);
                }

                // The temporary table carries only the split strings, so this loop yields exactly
                // one model per piece, in the order the pieces appeared in the setting.
                var models = new Models.ExpressModel[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new Models.ExpressModel
                    {
                        Name = Converter.Convert<String>(dataTable.Rows[i]["NAME"])
                    };
                }
                var list = models.ToList();
               
                return list;
            }
        }
        /// <summary>
        /// 快递类型
        /// </summary>
        public List<Models.ExpressModel> ExpressModel
        {
            // Follows the cache-then-load path and maps ID, CODE, NAME and STATUS. ID and STATUS
            // become nullable ints, and CODE and NAME become strings.
            get
            {
                DataTable dataTable = null;

                // With Cache false this read is skipped and dataTable stays null, which forces the
                // load below. With Cache true but nothing held in DataCache.ExpressModel, the load
                // also runs.
                if (this.Cache)
                {
                    dataTable = DataCache.ExpressModel;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadExpressModel();
                }

                // The array is sized to the row count, so the models keep the table's row order
                // one-to-one before any "none" entry is added.
                var models = new Models.ExpressModel[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new Models.ExpressModel
                    {
                        Id = Converter.Convert<Int32?>(dataTable.Rows[i]["ID"]),
                        Code = Converter.Convert<String>(dataTable.Rows[i]["CODE"]),
                        Name = Converter.Convert<String>(dataTable.Rows[i]["NAME"]),
                        Status = Converter.Convert<Int32?>(dataTable.Rows[i]["STATUS"]),
                    };
                }
                var list = models.ToList();

                // The "none" entry carries only the localized Name and leaves Id, Code and Status
                // at their defaults. It is inserted at index 0 so it precedes every loaded row.
                if (this.Optional)
                {
                    list.Insert(0, new Models.ExpressModel { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
        /// <summary>
        /// 角色
        /// </summary>
        public DataTable Role
        {
            // Returns the DataTable itself rather than mapped models, so callers read its columns
            // by name. LoadRole is called with a null argument.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.Role;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadRole(null);
                }

                // Here the "none" entry is a new row inserted at position 0 of the same DataTable
                // object obtained above, rather than an entry in a fresh list. Only its NAME
                // column is set, and the other columns keep the table's column defaults.
                if (this.Optional)
                {
                    DataRow dataRow = dataTable.NewRow();
                    dataRow["NAME"] = Language.Get("Lang.None");
                    dataTable.Rows.InsertAt(dataRow, 0);
                }
                return dataTable;
            }
        }
        /// <summary>
        /// 组织机构
        /// </summary>
        public List<Organization> Organization
        {
            // Maps thirteen columns per row. Id is a nullable int, while Type and Status are
            // converted to non-nullable Int16 and both dates to non-nullable DateTime. Site relies
            // on the Type value produced here.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.Organization;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadOrganization(null);
                }

                var models = new Models.Organization[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new Models.Organization
                    {
                        Id = Converter.Convert<Int32?>(dataTable.Rows[i]["ID"]),
                        Name = Converter.Convert<String>(dataTable.Rows[i]["NAME"]),
                        Alias = Converter.Convert<String>(dataTable.Rows[i]["ALIAS"]),
                        Type = Converter.Convert<Int16>(dataTable.Rows[i]["TYPE"]),
                        Address = Converter.Convert<String>(dataTable.Rows[i]["ADDRESS"]),
                        Contact = Converter.Convert<String>(dataTable.Rows[i]["CONTACT"]),
                        Phone = Converter.Convert<String>(dataTable.Rows[i]["PHONE"]),
                        CreateUser = Converter.Convert<String>(dataTable.Rows[i]["CREATE_USER"]),
                        CreateDate = Converter.Convert<DateTime>(dataTable.Rows[i]["CREATE_DATE"]),
                        ModifyUser = Converter.Convert<String>(dataTable.Rows[i]["MODIFY_USER"]),
                        ModifyDate = Converter.Convert<DateTime>(dataTable.Rows[i]["MODIFY_DATE"]),
                        Status = Converter.Convert<Int16>(dataTable.Rows[i]["STATUS"]),
                        Memo = Converter.Convert<String>(dataTable.Rows[i]["MEMO"])
                    };
                }
                var list = models.ToList();

                if (this.Optional)
                {
                    // The "none" entry sets only Name, so its Type keeps the default 0.
                    list.Insert(0, new Models.Organization { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
        /// <summary>
        /// 分拣机构
        /// </summary>
        public List<Organization> Site
        {
            // Obtains organizations through a new default-constructed provider. This instance's
            // Cache is therefore not used, and LoadOrganization is always called. The inner
            // provider's Optional is false, so no "none" entry reaches the filter.
            get
            {
                // Keeps only organizations whose Type equals 3, in the order Organization returned
                // them. For example, Types [1, 3, 2, 3] keep the second and fourth entries.
                var list = new DynamicDataProvider().Organization.Where(item => item.Type == 3).ToList();

                // This instance's own Optional decides the leading "none" entry. It is added after
                // filtering, so the Type test cannot remove it.
                if (this.Optional)
                {
                    list.Insert(0, new Models.Organization { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
        /// <summary>
        /// 运单服务商
        /// </summary>
        public List<Models.ServiceProvider> ServiceProvider
        {
            // Same cache-then-load path with LoadServiceProvider(null). Status is converted to a
            // nullable Int16 here, whereas Organization converts it to a non-nullable Int16.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.ServiceProvider;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadServiceProvider(null);
                }

                var models = new Models.ServiceProvider[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new Models.ServiceProvider
                    {
                        Id = Converter.Convert<Int32?>(dataTable.Rows[i]["ID"]),
                        Name = Converter.Convert<String>(dataTable.Rows[i]["NAME"]),
                        Address = Converter.Convert<String>(dataTable.Rows[i]["ADDRESS"]),
                        Contact = Converter.Convert<String>(dataTable.Rows[i]["CONTACT"]),
                        Phone = Converter.Convert<String>(dataTable.Rows[i]["PHONE"]),
                        Account = Converter.Convert<String>(dataTable.Rows[i]["ACCOUNT"]),
                        Status = Converter.Convert<Int16?>(dataTable.Rows[i]["STATUS"]),
                        Memo = Converter.Convert<String>(dataTable.Rows[i]["MEMO"])
                    };
                }
                var list = models.ToList();

                if (this.Optional)
                {
                    list.Insert(0, new Models.ServiceProvider { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
        /// <summary>
        /// 运单入库类型
        /// </summary>
        public List<Models.ReplenishmentType> ReplenishmentType
        {
            // Uses LoadReplenishmentType, which takes no argument. Each row gives a model filled
            // only from the TYPE column.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.ReplenishmentType;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadReplenishmentType();
                }

                var models = new Models.ReplenishmentType[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new Models.ReplenishmentType
                    {
                        Type= Converter.Convert<String>(dataTable.Rows[i]["TYPE"])
                    };
                }
                var list = models.ToList();

                if (this.Optional)
                {
                    // The "none" text goes into Type because that is the only field this model is
                    // given.
                    list.Insert(0, new Models.ReplenishmentType { Type = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// 运单业务类型
        /// </summary>
        public List<Models.ServiceType> ServiceType
        {
            // Maps nine columns. CreateDate is converted to DateTime while ModifyDate is converted
            // to String, so the two dates reach callers as different types. API_CODE is read into
            // ApiCode.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.ServiceType;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadServiceType(null);
                }

                var models = new Models.ServiceType[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new Models.ServiceType
                    {
                        Id = Converter.Convert<Int32?>(dataTable.Rows[i]["ID"]),
                        Name = Converter.Convert<String>(dataTable.Rows[i]["NAME"]),
                        CreateUser = Converter.Convert<String>(dataTable.Rows[i]["CREATE_USER"]),
                        CreateDate = Converter.Convert<DateTime>(dataTable.Rows[i]["CREATE_DATE"]),
                        ModifyUser = Converter.Convert<String>(dataTable.Rows[i]["MODIFY_USER"]),
                        ModifyDate = Converter.Convert<String>(dataTable.Rows[i]["MODIFY_DATE"]),
                        Status = Converter.Convert<Int16>(dataTable.Rows[i]["STATUS"]),
                        Memo = Converter.Convert<String>(dataTable.Rows[i]["MEMO"]),
                        ApiCode = Converter.Convert<String>(dataTable.Rows[i]["API_CODE"])
                    };
                }
                var list = models.ToList();

                if (this.Optional)
                {
                    list.Insert(0, new Models.ServiceType { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// 分拣规则
        /// </summary>
        public List<Models.SortingRule> SortingRule
        {
            // Maps Rule and Description as plain strings alongside the audit columns. No STATUS
            // column is read for sorting rules.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.SortingRule;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadSortingRule(null);
                }

                var models = new Models.SortingRule[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new Models.SortingRule
                    {
                        Id = Converter.Convert<Int32?>(dataTable.Rows[i]["ID"]),
                        Name = Converter.Convert<String>(dataTable.Rows[i]["NAME"]),
                        Description = Converter.Convert<String>(dataTable.Rows[i]["DESCRIPTION"]),
                        Rule = Converter.Convert<String>(dataTable.Rows[i]["RULE"]),
                        CreateUser = Converter.Convert<String>(dataTable.Rows[i]["CREATE_USER"]),
                        CreateDate = Converter.Convert<DateTime>(dataTable.Rows[i]["CREATE_DATE"]),
                        ModifyUser = Converter.Convert<String>(dataTable.Rows[i]["MODIFY_USER"]),
                        ModifyDate = Converter.Convert<DateTime>(dataTable.Rows[i]["MODIFY_DATE"])
                    };
                }
                var list = models.ToList();

                if (this.Optional)
                {
                    list.Insert(0, new Models.SortingRule { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// 价格
        /// </summary>
        public List<Price> Price
        {
            // CUSTOMS_FEE, FUEL_FEE and DISCOUNT become nullable decimals, so an empty fee can be
            // told apart from zero as far as Converter returns null for it. The audit dates are
            // non-nullable DateTime.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.Price;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadPrice(null);
                }

                var models = new Models.Price[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new Models.Price
                    {
                        Id = Converter.Convert<Int32?>(dataTable.Rows[i]["ID"]),
                        Name = Converter.Convert<String>(dataTable.Rows[i]["NAME"]),
                        CustomsFee = Converter.Convert<Decimal?>(dataTable.Rows[i]["CUSTOMS_FEE"]),
                        FuelFee = Converter.Convert<Decimal?>(dataTable.Rows[i]["FUEL_FEE"]),
                        Discount = Converter.Convert<Decimal?>(dataTable.Rows[i]["DISCOUNT"]),
                        CreateUser = Converter.Convert<String>(dataTable.Rows[i]["CREATE_USER"]),
                        CreateDate = Converter.Convert<DateTime>(dataTable.Rows[i]["CREATE_DATE"]),
                        ModifyUser = Converter.Convert<String>(dataTable.Rows[i]["MODIFY_USER"]),
                        ModifyDate = Converter.Convert<DateTime>(dataTable.Rows[i]["MODIFY_DATE"]),
                        Status = Converter.Convert<Int16>(dataTable.Rows[i]["STATUS"]),
                        Memo = Converter.Convert<String>(dataTable.Rows[i]["MEMO"])
                    };
                }
                var list = models.ToList();

                if (this.Optional)
                {
                    list.Insert(0, new Models.Price { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }


        /// <summary>
        /// 供应商价格
        /// </summary>
        public List<Price> SupplierCost
        {
            // Uses the same column mapping and the same Price model as the Price property, but its
            // data comes from DataCache.SupplierCost or LoadSupplierCost. Both sources must
            // therefore expose the same eleven columns.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.SupplierCost;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadSupplierCost(null);
                }

                var models = new Models.Price[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new Models.Price
                    {
                        Id = Converter.Convert<Int32?>(dataTable.Rows[i]["ID"]),
                        Name = Converter.Convert<String>(dataTable.Rows[i]["NAME"]),
                        CustomsFee = Converter.Convert<Decimal?>(dataTable.Rows[i]["CUSTOMS_FEE"]),
                        FuelFee = Converter.Convert<Decimal?>(dataTable.Rows[i]["FUEL_FEE"]),
                        Discount = Converter.Convert<Decimal?>(dataTable.Rows[i]["DISCOUNT"]),
                        CreateUser = Converter.Convert<String>(dataTable.Rows[i]["CREATE_USER"]),
                        CreateDate = Converter.Convert<DateTime>(dataTable.Rows[i]["CREATE_DATE"]),
                        ModifyUser = Converter.Convert<String>(dataTable.Rows[i]["MODIFY_USER"]),
                        ModifyDate = Converter.Convert<DateTime>(dataTable.Rows[i]["MODIFY_DATE"]),
                        Status = Converter.Convert<Int16>(dataTable.Rows[i]["STATUS"]),
                        Memo = Converter.Convert<String>(dataTable.Rows[i]["MEMO"])
                    };
                }
                var list = models.ToList();

                if (this.Optional)
                {
                    list.Insert(0, new Models.Price { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// 货币类型
        /// </summary>
        public List<Currency> Currency
        {
            // Keeps only NAME and EXCHANGE_RATE. The rate becomes a nullable decimal, and the
            // model has no Id.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.Currency;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadCurrency(null);
                }

                var models = new Models.Currency[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new Models.Currency
                    {
                        Name = Converter.Convert<String>(dataTable.Rows[i]["NAME"]),
                        ExchangeRate = Converter.Convert<Decimal?>(dataTable.Rows[i]["EXCHANGE_RATE"])
                    };
                }
                var list = models.ToList();

                if (this.Optional)
                {
                    list.Insert(0, new Models.Currency { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
        /// <summary>
        /// 调度计划（配置表）
        /// </summary>
        public List<KeyValueEntry> Schedule
        {
            // Turns configuration rows into key/value entries whose display name comes from
            // Language rather than from the table.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.Schedule;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadSchedule(null);
                }
                List<KeyValueEntry> list = new List<KeyValueEntry>();

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    String key = Converter.Convert<String>(dataTable.Rows[i]["KEY"]);
                    String value = Converter.Convert<String>(dataTable.Rows[i]["VALUE"]);
                    // The resource key is built as "Lang.Enum.Config." plus the row's KEY. For
                    // example, KEY "x" is looked up as "Lang.Enum.Config.x".
                    String name = Language.Get("Lang.Enum.Config." + key);

                    // Rows with no localized name are dropped, so only keys that have a resource
                    // entry appear. The list can therefore be shorter than the row count.
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    list.Add(new KeyValueEntry { Key = key, Value = value, Name = name });
                }
                if (this.Optional)
                {
                    // The "none" entry has only Name, with Key and Value left unset.
                    list.Insert(0, new Models.KeyValueEntry { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
        /// <summary>
        /// 用户列表
        /// </summary>
        public List<User> User
        {
            // Reads only ID, ACCOUNT and NAME. Id is converted to String here, not to a number as
            // in most other models.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.User;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadUser(null);
                }

                var models = new Models.User[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new Models.User
                    {
                        Id = Converter.Convert<String>(dataTable.Rows[i]["ID"]),
                        Account = Converter.Convert<String>(dataTable.Rows[i]["ACCOUNT"]),
                        Name = Converter.Convert<String>(dataTable.Rows[i]["NAME"]),
                    };
                }
                var list = models.ToList();

                if (this.Optional)
                {
                    // Id is set to null explicitly, so the "none" entry has no user id while still
                    // showing the localized name.
                    list.Insert(0, new Models.User { Id = null, Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
        /// <summary>
        /// 客户
        /// </summary>
        public List<Customer> Client
        {
            // Maps six columns into Customer models. CREATE_DATE becomes a non-nullable DateTime,
            // and MANAGER_NAME and MOBILE_PHONE are kept as strings.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.Client;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadClient(null);
                }

                var models = new Models.Customer[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new Models.Customer
                    {
                        Id = Converter.Convert<Int32?>(dataTable.Rows[i]["ID"]),
                        Name = Converter.Convert<String>(dataTable.Rows[i]["NAME"]),
                        Email = Converter.Convert<String>(dataTable.Rows[i]["EMAIL"]),
                        MobilePhone = Converter.Convert<String>(dataTable.Rows[i]["MOBILE_PHONE"]),
                        ManagerName = Converter.Convert<String>(dataTable.Rows[i]["MANAGER_NAME"]),
                        CreateDate = Converter.Convert<DateTime>(dataTable.Rows[i]["CREATE_DATE"])
                    };
                }
                var list = models.ToList();

                if (this.Optional)
                {
                    list.Insert(0, new Models.Customer { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
        /// <summary>
        /// 在线服务商
        /// </summary>
        public List<ServiceProviderConnectionMessage> ConnectedServiceProvider
        {
            // DataCache already supplies a List of connection messages here, so no row mapping is
            // done. The list is returned as obtained, apart from the optional "none" entry.
            get
            {
                List<ServiceProviderConnectionMessage> list = null;

                if (this.Cache)
                {
                    list = DataCache.ConnectedServiceProvider;
                }
                if (list == null)
                {
                    list = DataCache.LoadConnectedServiceProvider();
                }

                if (this.Optional)
                {
                    // The "none" entry is inserted into the list object obtained above, not into a
                    // copy made in this getter.
                    list.Insert(0, new Models.ServiceProviderConnectionMessage { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
        /// <summary>
        /// 在线服务商网络
        /// </summary>
        public DataTable ConnectedTrackNetwrok
        {
            // Passes the DataTable through unchanged. Optional is not consulted, so no "none" row
            // is ever added.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.ConnectedTrackNetwrok;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadConnectedTrackNetwrok();
                }
                return dataTable;
            }
        }
        /// <summary>
        /// 快递类型分组名称
        /// </summary>
        public List<StringEntry> ExpressModelGroup
        {
            // Same cache-then-load path, producing plain name entries from the NAME column only.
            get
            {
                DataTable dataTable = null;

                if (Cache)
                {
                    dataTable = DataCache.ExpressModelGroup;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadExpressModelGroup();
                }

                var models = new StringEntry[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new StringEntry
                    {
                        Name = Converter.Convert<String>(dataTable.Rows[i]["NAME"])
                    };
                }
                var list = models.ToList();

                if (this.Optional)
                {
                    list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
        /// <summary>
        /// 目的地
        /// </summary>
        public List<Destination> Destination
        {
            // Maps six columns. POSTCODE_EXPRESSION and PHONE_EXPRESSION are kept as raw strings
            // without interpretation here.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.Destination;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadDestination();
                }

                var models = new Models.Destination[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    models[i] = new Models.Destination
                    {
                        Id = Converter.Convert<Int32?>(dataTable.Rows[i]["ID"]),
                        Name = Converter.Convert<String>(dataTable.Rows[i]["NAME"]),
                        PostcodeExpression = Converter.Convert<String>(dataTable.Rows[i]["POSTCODE_EXPRESSION"]),
                        PhoneExpression = Converter.Convert<String>(dataTable.Rows[i]["PHONE_EXPRESSION"]),
                        Code = Converter.Convert<String>(dataTable.Rows[i]["CODE"]),
                        Alias = Converter.Convert<String>(dataTable.Rows[i]["ALIAS"])
                    };
                }
                var list = models.ToList();

                if (this.Optional)
                {
                    list.Insert(0, new Models.Destination { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
        /// <summary>
        /// 配置表
        /// </summary>
        public List<StringEntry> TrackingConfig
        {
            // Queries T_TRACKING_CONFIG directly on each read, without DataCache. It always starts
            // the list with a "none" entry, whatever Optional is set to.
            get
            {
                String sql = "select t.code,t.name from T_TRACKING_CONFIG t";
                DataTable dataTable = DataRequest.Query(sql);
                // The array is one slot longer than the row count. Slot 0 is reserved and row i
                // goes into slot i + 1. For example, two rows give three entries: none, row 0, row
                // 1.
                var models = new Models.StringEntry[dataTable.Rows.Count + 1];
                // The "none" entry's Value is an empty string rather than left unset, unlike the
                // "none" entries of the other StringEntry lists.
                models[0] = new StringEntry { Value = "", Name = Language.Get("Lang.None") };
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // No ORDER BY is used, so the entries follow whatever order the database
                    // returns the rows in.
                    var value = Converter.Convert<String>(dataTable.Rows[i]["CODE"]);
                    var name = Converter.Convert<String>(dataTable.Rows[i]["NAME"]);
                    models[i + 1] = new StringEntry { Value = value, Name = name };
                }
                var list = models.ToList();
                return list;
            }
        }

        /// <summary>
        /// 作业类型
        /// </summary>
        public List<StringEntry> Action
        {
            get
            {
                // Builds a fixed list of six operation codes. The codes are literal strings and
                // only the labels come from Language. Cache and Optional are not consulted.
                List<StringEntry> list = new List<StringEntry>();
                list.Add(new StringEntry("INBOUND", Language.Get("Lang.CheckIn")));
                list.Add(new StringEntry("OUTBOUND", Language.Get("Lang.CheckOut")));
                list.Add(new StringEntry("SEND", Language.Get("Lang.SiteSending")));
                list.Add(new StringEntry("RECEIVE", Language.Get("Lang.SiteReceiving")));
                list.Add(new StringEntry("INTERCEPT", Language.Get("Lang.OrderIntercept")));
                list.Add(new StringEntry("UNPAID", Language.Get("Lang.Arrears")));
                return list;
            }
        }
        /// <summary>
        /// 作业节点
        /// </summary>
        public DataTable OrderTracks
        {
            // Uses the cache-then-load path, then adds a "none" row unconditionally without
            // checking Optional.
            get
            {
                DataTable dataTable = null;

                if (this.Cache)
                {
                    dataTable = DataCache.OrderTrack;
                }
                if (dataTable == null)
                {
                    dataTable = DataCache.LoadOrderTrack();
                }
                // The new row belongs to the same DataTable obtained above and sets only NAME. It
                // is inserted at position 0 of that table before the table is returned.
                DataRow dataRow = dataTable.NewRow();
                dataRow["NAME"] = Language.Get("Lang.None");

                dataTable.Rows.InsertAt(dataRow, 0);
                return dataTable;
            }
        }
        /// <summary>
        /// 作业节点
        /// </summary>
        public List<OrderTrack> OrderTracksList
        {
            get
            {
                // Reads the same tracking-config table as TrackingConfig, but with more columns
                // and newest create_date first. The "1 = 1" condition applies no filter.
                var sql = @"  select t.id, t.code, t.name, t.alias, t.tracking_status
                                  from t_tracking_config t
                                 where 1 = 1
                                 order by t.create_date desc";
                DataTable dataTable = DataRequest.Query(sql);

                var models = new OrderTrack[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // OrderTrack is built positionally: id, code, name, alias and tracking status.
                    // Changing the constructor's parameter order would silently swap these values.
                    // No "none" entry is added.
                    models[i] = new OrderTrack(
                            Converter.Convert<Int32?>(dataTable.Rows[i]["ID"]),
                            Converter.Convert<String>(dataTable.Rows[i]["CODE"]),
                            Converter.Convert<String>(dataTable.Rows[i]["NAME"]),
                            Converter.Convert<String>(dataTable.Rows[i]["ALIAS"]),
                            Converter.Convert<Int32?>(dataTable.Rows[i]["TRACKING_STATUS"])
                        );
                }
                var list = models.ToList();
                return list;
            }
        }

        /// <summary>
        /// 收款账户
        /// </summary>
        public List<StringEntry> BankAccount
        {
            get
            {
                // Both Value and Name come from numbered Language resources 1 to 11. The eleven
                // accounts therefore depend on the loaded resources, not on the database, and
                // appear in this fixed order.
                var vs = new StringEntry[] {
                    new StringEntry{ Value = Language.Get("Lang.BankAccount.1"), Name = Language.Get("Lang.BankAccountName.1")},
                    new StringEntry{ Value = Language.Get("Lang.BankAccount.2"), Name = Language.Get("Lang.BankAccountName.2")},
                    new StringEntry{ Value = Language.Get("Lang.BankAccount.3"), Name = Language.Get("Lang.BankAccountName.3")},
                    new StringEntry{ Value = Language.Get("Lang.BankAccount.4"), Name = Language.Get("Lang.BankAccountName.4")},
                    new StringEntry{ Value = Language.Get("Lang.BankAccount.5"), Name = Language.Get("Lang.BankAccountName.5")},
                    new StringEntry{ Value = Language.Get("Lang.BankAccount.6"), Name = Language.Get("Lang.BankAccountName.6")},
                    new StringEntry{ Value = Language.Get("Lang.BankAccount.7"), Name = Language.Get("Lang.BankAccountName.7")},
                    new StringEntry{ Value = Language.Get("Lang.BankAccount.8"), Name = Language.Get("Lang.BankAccountName.8")},
                    new StringEntry{ Value = Language.Get("Lang.BankAccount.9"), Name = Language.Get("Lang.BankAccountName.9")},
                    new StringEntry{ Value = Language.Get("Lang.BankAccount.10"), Name = Language.Get("Lang.BankAccountName.10")},
                    new StringEntry{ Value = Language.Get("Lang.BankAccount.11"), Name = Language.Get("Lang.BankAccountName.11")},
                };
                var list = vs.ToList();

                if (this.Optional)
                {
                    // The "none" entry sets only Name and leaves Value unset, unlike
                    // TrackingConfig's empty-string Value.
                    list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// 国家: read from t_country on each call, ordered by code; with Optional a "none" entry
        /// (only Cname set) comes first.
        /// </summary>
        public List<Country> Country
        {
            get
            {
                DataTable dataTable = DataRequest.Query("select c.id, c.code, c.cname, c.ename from t_country c order by c.code");
                var list = new List<Country>();
                // Column lookups use upper-case names against the lower-case SQL column names,
                // which DataTable matches case-insensitively. Rows are added in the code order
                // given by the query.
                foreach (DataRow row in dataTable.Rows)
                {
                    list.Add(new Models.Country
                    {
                        Id = Converter.Convert<Int32?>(row["ID"]),
                        Code = Converter.Convert<String>(row["CODE"]),
                        Cname = Converter.Convert<String>(row["CNAME"]),
                        Ename = Converter.Convert<String>(row["ENAME"])
                    });
                }
                if (this.Optional)
                {
                    list.Insert(0, new Models.Country { Cname = Language.Get("Lang.None") });
                }
                return list;
            }
        }
    }
}
