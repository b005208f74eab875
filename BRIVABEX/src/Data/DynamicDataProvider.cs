/*
 * Turns lookup data into lists of model objects, or into DataTables, for pickers and filters
 * elsewhere in the program. Most getters follow the same path. When Cache is true they first read
 * the matching DataCache property, and if that gives null they call its Load method. They then map
 * each row's columns onto a model with Converter.Convert. When Optional is true they put an entry
 * named by the localized "Lang.None" text at index 0. A few getters query DataRequest directly,
 * and two build fixed lists from Language strings. The work runs again on every read, since
 * nothing is stored in this object except the two flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Core.Proxy;
using BRIVABEX.Models;

namespace BRIVABEX.Data
{
    /// <summary>
    /// Every property does its work inside its getter, so a caller pays a cache lookup or database
    /// query on each read. There is no stored result, so two reads return separate lists (the
    /// DataTable-returning getters aside).
    /// </summary>
    public class DynamicDataProvider
    {
        /// <summary>
        /// Leaves Cache and Optional both false: getters always call the DataCache Load methods and
        /// add no placeholder entry.
        /// </summary>
        public DynamicDataProvider()
        {
        }

        /// <summary>
        /// Sets only Optional; Cache stays false, so getters still go straight to the Load methods
        /// unless a caller sets Cache afterwards.
        /// </summary>
        public DynamicDataProvider(bool option)
        {
            Optional = option;
        }

        /// <summary>
        /// When true, getters try the DataCache property first and use the Load method only when
        /// that property is null. When false, the DataCache property is never read and the Load
        /// method is always called.
        /// </summary>
        public bool Cache { get; set; }

        /// <summary>
        /// When true, most getters add a placeholder at index 0 whose display field is the
        /// "Lang.None" text and whose other fields keep their defaults. CostLableType, CostModel,
        /// TrackingConfig, Action, OrderTracks, OrderTracksList and ConnectedTrackNetwrok ignore
        /// this flag.
        /// </summary>
        public bool Optional { get; set; }

        /// <summary>
        /// Lists the distinct non-null values of the mark column of t_merged_cost, one entry per
        /// value with only Name set. It queries the database on every read and ignores both Cache
        /// and Optional.
        /// </summary>
        public List<ExpressModel> CostLableType
        {
            get
            {

                // The empty table is discarded at once; only the query result on the next line is
                // used.
                DataTable dt = new DataTable();
                dt = DataRequest.Query(string.Format(@"SELECT distinct m.mark FROM t_merged_cost m where m.mark is not null"));
                // A null result from the query yields null rather than an empty list, so callers
                // must handle both. This is the only getter here that checks for a null table.
                if (dt == null)
                {
                    return null;
                }
                // The SQL selects lower-case "mark" while the row lookup below uses "MARK";
                // DataRow name lookups fall back to a case-insensitive column match, so both refer
                // to the same column.
                var entities = new ExpressModel[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new ExpressModel
                    {
                        Name = Converter.Convert<string>(dt.Rows[i]["MARK"]),
                    };
                }
                return entities.ToList();
            }
        }
        /// <summary>
        /// Builds entries from the comma-separated value stored under the 'cost.type' key in
        /// t_config. The string is split, put into a one-column table, and read back as one entry
        /// per piece. For "A,B,,C" it returns four entries named "A", "B", an empty name and "C".
        /// Pieces are not trimmed, so spaces around commas stay in the names. Cache and Optional
        /// are ignored.
        /// </summary>
        public List<ExpressModel> CostModel
        {
            get
            {
                DataTable dt = null;
                // The value is split before any null check, so a null result from QueryOne would
                // make Split throw here.
                string[] costType = DataRequest.QueryOne<string>(string.Format(@"select t.value from t_config t where t.key='cost.type'"), null).Split(',');  //获取对应的名称
                // The table is only a staging step: each split piece becomes a row in column
                // "Name", and the loop below turns rows into models.
                dt = new DataTable();
                dt.Columns.Add("Name", typeof(string));
                foreach (string str in costType)
                {
                    DataRow dtr = dt.NewRow();
                    dtr["Name"] = Converter.Convert<string>(str);
                    dt.Rows.Add(dtr);
                }

                // Reading "NAME" works against the "Name" column added above because the lookup
                // falls back to a case-insensitive match.
                var entities = new ExpressModel[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new ExpressModel
                    {
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                    };
                }
                return entities.ToList();
            }
        }

        /// <summary>
        /// Maps the express model table to ExpressModel entries with Id, Code, Name and Status. Id
        /// and Status are read as nullable ints, so DB nulls in those columns stay null.
        /// </summary>
        public List<ExpressModel> ExpressModel
        {
            get
            {
                DataTable dt = null;
                // Only a cached table that is not null is used. A null cache entry, or Cache being
                // false, falls through to the Load call below, so dt is never null when the
                // mapping starts unless the Load method returns null.
                if (Cache)
                {
                    dt = DataCache.ExpressModel;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadExpressModel();
                }
                // The array is sized to the row count, so every slot is filled by the loop. A
                // table with no rows gives an empty list, or just the placeholder when Optional is
                // set.
                var entities = new ExpressModel[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new ExpressModel
                    {
                        Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Code = Converter.Convert<string>(dt.Rows[i]["CODE"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        Status = Converter.Convert<int?>(dt.Rows[i]["STATUS"])
                    };
                }
                List<ExpressModel> list = entities.ToList();
                // The placeholder goes first so a picker shows "none" at the top. Its Id, Code and
                // Status stay null.
                if (Optional)
                {
                    list.Insert(0, new ExpressModel { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

  
        /// <summary>
        /// Returns the role table itself rather than mapped models, so callers bind to its columns
        /// directly.
        /// </summary>
        public DataTable Role
        {
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.Role;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadRole();
                }
                // With Optional set, a new row is added at position 0 of the table obtained above,
                // with only NAME filled. Its other columns keep their defaults. No copy of the
                // table is made here, so the row goes into exactly the object DataCache returned.
                if (Optional)
                {
                    DataRow row = dt.NewRow();
                    row["NAME"] = Language.Get("Lang.None");
                    dt.Rows.InsertAt(row, 0);
                }
                return dt;
            }
        }

        /// <summary>
        /// Maps organization rows to full Organization models, including audit fields. Type, Status
        /// and both dates are read as non-nullable values, while Id is nullable.
        /// </summary>
        public List<Organization> Organization
        {
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.Organization;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadOrganization();
                }
                var entities = new Organization[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new Organization
                    {
                        Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        Alias = Converter.Convert<string>(dt.Rows[i]["ALIAS"]),
                        Type = Converter.Convert<short>(dt.Rows[i]["TYPE"]),
                        Address = Converter.Convert<string>(dt.Rows[i]["ADDRESS"]),
                        Contact = Converter.Convert<string>(dt.Rows[i]["CONTACT"]),
                        Phone = Converter.Convert<string>(dt.Rows[i]["PHONE"]),
                        CreateUser = Converter.Convert<string>(dt.Rows[i]["CREATE_USER"]),
                        CreateDate = Converter.Convert<DateTime>(dt.Rows[i]["CREATE_DATE"]),
                        ModifyUser = Converter.Convert<string>(dt.Rows[i]["MODIFY_USER"]),
                        ModifyDate = Converter.Convert<DateTime>(dt.Rows[i]["MODIFY_DATE"]),
                        Status = Converter.Convert<short>(dt.Rows[i]["STATUS"]),
                        Memo = Converter.Convert<string>(dt.Rows[i]["MEMO"])
                    };
                }
                List<Organization> list = entities.ToList();
                if (Optional)
                {
                    list.Insert(0, new Organization { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// 站点（筛选出来的网点）
        /// </summary>
        public List<Organization> Site
        {
            // Filters organizations to those with Type equal to 3. The list comes from a fresh
            // provider whose flags are both false, so it always goes through LoadOrganization,
            // even if this instance has Cache set. It also carries no inner placeholder, so the
            // Optional check below adds at most one. For five organizations of which two have Type
            // 3, it returns two entries, or three with Optional.
            get
            {
                List<Organization> list = new DynamicDataProvider().Organization.Where(item => item.Type == 3).ToList();
                if (Optional)
                {
                    list.Insert(0, new Organization { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// 服务商
        /// </summary>
        public List<ServiceProvider> ServiceProvider
        {
            // Maps service provider rows to ServiceProvider models. Status is read as a nullable
            // short here, unlike the non-nullable short used for Organization.
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.ServiceProvider;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadServiceProvider();
                }
                var entities = new ServiceProvider[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new ServiceProvider
                    {
                        Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        Address = Converter.Convert<string>(dt.Rows[i]["ADDRESS"]),
                        Contact = Converter.Convert<string>(dt.Rows[i]["CONTACT"]),
                        Phone = Converter.Convert<string>(dt.Rows[i]["PHONE"]),
                        Account=Converter.Convert<string>(dt.Rows[i]["ACCOUNT"]),
                        Status = Converter.Convert<short?>(dt.Rows[i]["STATUS"]),
                        Memo=Converter.Convert<string>(dt.Rows[i]["MEMO"])
                    };
                }
                List<ServiceProvider> list = entities.ToList();
                if (Optional)
                {
                    list.Insert(0, new ServiceProvider { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Maps each row's TYPE column into a ReplenishmentType that has only a Type field.
        /// </summary>
        public List<ReplenishmentType> ReplenishmentType
        {
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.ReplenishmentType;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadReplenishmentType();
                }
                var entities = new ReplenishmentType[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new ReplenishmentType
                    {
                        Type = Converter.Convert<string>(dt.Rows[i]["TYPE"]),
                    };
                }
                List<ReplenishmentType> list = entities.ToList();
                if (Optional)
                {
                    // The placeholder text goes into Type, the only field this model gets from the
                    // table, instead of Name as in the other getters.
                    list.Insert(0, new ReplenishmentType { Type = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// 服务类型
        /// </summary>
        public List<ServiceType> ServiceType
        {
            // Maps service type rows to ServiceType models, including the API_CODE column.
            // ModifyDate is read as a string here while CreateDate is read as a DateTime.
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.ServiceType;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadServiceType();
                }
                var entities = new ServiceType[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new ServiceType
                    {
                        Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        CreateUser = Converter.Convert<string>(dt.Rows[i]["CREATE_USER"]),
                        CreateDate = Converter.Convert<DateTime>(dt.Rows[i]["CREATE_DATE"]),
                        ModifyUser = Converter.Convert<string>(dt.Rows[i]["MODIFY_USER"]),
                        ModifyDate = Converter.Convert<string>(dt.Rows[i]["MODIFY_DATE"]),
                        Status = Converter.Convert<short>(dt.Rows[i]["STATUS"]),
                        Memo = Converter.Convert<string>(dt.Rows[i]["MEMO"]),
                        ApiCode=Converter.Convert<string>(dt.Rows[i]["API_CODE"])
                    };
                }
                List<ServiceType> list = entities.ToList();
                if (Optional)
                {
                    list.Insert(0, new ServiceType { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// 分拣规则
        /// </summary>
        public List<SortingRule> SortingRule
        {
            // Maps sorting rule rows to SortingRule models. The RULE column is copied as text
            // without being parsed.
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.SortingRule;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadSortingRule();
                }
                var entities = new SortingRule[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new SortingRule
                    {
                        Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        Description = Converter.Convert<string>(dt.Rows[i]["DESCRIPTION"]),
                        Rule = Converter.Convert<string>(dt.Rows[i]["RULE"]),
                        CreateUser = Converter.Convert<string>(dt.Rows[i]["CREATE_USER"]),
                        CreateDate = Converter.Convert<DateTime>(dt.Rows[i]["CREATE_DATE"]),
                        ModifyUser = Converter.Convert<string>(dt.Rows[i]["MODIFY_USER"]),
                        ModifyDate = Converter.Convert<DateTime>(dt.Rows[i]["MODIFY_DATE"])
                    };
                }
                List<SortingRule> list = entities.ToList();
                if (Optional)
                {
                    list.Insert(0, new SortingRule { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// 价格加载
        /// </summary>
        public List<Price> Price
        {
            // Maps price rows to Price models. The fee and discount columns are read as nullable
            // decimals, so null values stay null instead of becoming zero.
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.Price;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadPrice();
                }
                var entities = new Price[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new Price
                    {
                        Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        CustomsFee = Converter.Convert<decimal?>(dt.Rows[i]["CUSTOMS_FEE"]),
                        FuelFee = Converter.Convert<decimal?>(dt.Rows[i]["FUEL_FEE"]),
                        Discount = Converter.Convert<decimal?>(dt.Rows[i]["DISCOUNT"]),
                        CreateUser = Converter.Convert<string>(dt.Rows[i]["CREATE_USER"]),
                        CreateDate = Converter.Convert<DateTime>(dt.Rows[i]["CREATE_DATE"]),
                        ModifyUser = Converter.Convert<string>(dt.Rows[i]["MODIFY_USER"]),
                        ModifyDate = Converter.Convert<DateTime>(dt.Rows[i]["MODIFY_DATE"]),
                        Status = Converter.Convert<short>(dt.Rows[i]["STATUS"]),
                        Memo = Converter.Convert<string>(dt.Rows[i]["MEMO"])
                    };
                }
                List<Price> list = entities.ToList();
                if (Optional)
                {
                    list.Insert(0, new Price { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// 供应商成本加载
        /// </summary>
        public List<Price> SupplierCost
        {
            // Uses the same Price model and the same column list as the Price getter, so the
            // supplier cost table must expose all of those columns or the row lookups throw.
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.SupplierCost;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadSupplierCost();
                }
                var entities = new Price[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new Price
                    {
                        Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        CustomsFee = Converter.Convert<decimal?>(dt.Rows[i]["CUSTOMS_FEE"]),
                        FuelFee = Converter.Convert<decimal?>(dt.Rows[i]["FUEL_FEE"]),
                        Discount = Converter.Convert<decimal?>(dt.Rows[i]["DISCOUNT"]),
                        CreateUser = Converter.Convert<string>(dt.Rows[i]["CREATE_USER"]),
                        CreateDate = Converter.Convert<DateTime>(dt.Rows[i]["CREATE_DATE"]),
                        ModifyUser = Converter.Convert<string>(dt.Rows[i]["MODIFY_USER"]),
                        ModifyDate = Converter.Convert<DateTime>(dt.Rows[i]["MODIFY_DATE"]),
                        Status = Converter.Convert<short>(dt.Rows[i]["STATUS"]),
                        Memo = Converter.Convert<string>(dt.Rows[i]["MEMO"])
                    };
                }
                List<Price> list = entities.ToList();
                if (Optional)
                {
                    list.Insert(0, new Price { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Maps currency rows to Currency models with a name and a nullable exchange rate.
        /// </summary>
        public List<Currency> Currency
        {
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.Currency;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadCurrency();
                }
                var entities = new Currency[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new Currency
                    {
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        ExchangeRate = Converter.Convert<decimal?>(dt.Rows[i]["EXCHANGE_RATE"])
                    };
                }
                List<Currency> list = entities.ToList();
                if (Optional)
                {
                    list.Insert(0, new Currency { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Builds key/value entries from the schedule table and labels each one with a localized
        /// text.
        /// </summary>
        public List<KeyValueEntry> Schedule
        {
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.Schedule;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadSchedule();
                }

                // A growable list is used instead of a fixed array because rows can be skipped, so
                // the final count is not known in advance.
                List<KeyValueEntry> list = new List<KeyValueEntry>();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var key = Converter.Convert<string>(dt.Rows[i]["KEY"]);
                    var value = Converter.Convert<string>(dt.Rows[i]["VALUE"]);
                    // The label key is "Lang.Enum.Config." plus the row's KEY. For a key "X" it
                    // looks up "Lang.Enum.Config.X", and a null or empty result drops that row
                    // entirely. Adding a schedule row therefore takes a matching language entry
                    // before it shows up.
                    var text = Language.Get("Lang.Enum.Config." + key);
                    if (!string.IsNullOrEmpty(text))
                    {
                        list.Add(new KeyValueEntry
                        {
                            Key = key,
                            Value = value,
                            Name = text
                        });
                    }
                }
                if (Optional)
                {
                    // The placeholder has no Key or Value, only the localized Name.
                    list.Insert(0, new KeyValueEntry { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Maps user rows to User models. Id is read as a string, not an int as in most other
        /// getters.
        /// </summary>
        public List<User> User
        {
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.User;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadUser();
                }
                var entities = new User[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new User
                    {
                        Id = Converter.Convert<string>(dt.Rows[i]["ID"]),
                        Account = Converter.Convert<string>(dt.Rows[i]["ACCOUNT"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"])
                    };
                }
                List<User> list = entities.ToList();
                if (Optional)
                {
                    // The placeholder's Id is set to null explicitly, which matches the default
                    // for a string field.
                    list.Insert(0, new User { Id = null, Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Maps client rows to Customer models with contact fields and a non-nullable CreateDate.
        /// </summary>
        public List<Customer> Client
        {
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.Client;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadClient();
                }
                var entities = new Customer[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new Customer
                    {
                        Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        Email = Converter.Convert<string>(dt.Rows[i]["EMAIL"]),
                        MobilePhone = Converter.Convert<string>(dt.Rows[i]["MOBILE_PHONE"]),
                        ManagerName = Converter.Convert<string>(dt.Rows[i]["MANAGER_NAME"]),
                        CreateDate = Converter.Convert<DateTime>(dt.Rows[i]["CREATE_DATE"]),
                    };
                }
                List<Customer> list = entities.ToList();
                if (Optional)
                {
                    list.Insert(0, new Customer { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Unlike the table-based getters, DataCache supplies the list directly, so no mapping
        /// happens here.
        /// </summary>
        public List<ServiceProviderConnectionMessage> ConnectedServiceProvider
        {
            get
            {
                List<ServiceProviderConnectionMessage> list = null;
                if (Cache)
                {
                    list = DataCache.ConnectedServiceProvider;
                }
                if (list == null)
                {
                    list = DataCache.LoadConnectedServiceProvider();
                }
                // The placeholder is inserted into the list object obtained from DataCache, not
                // into a copy made here.
                if (Optional)
                {
                    list.Insert(0, new ServiceProviderConnectionMessage { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Returns the track network table as DataCache gives it: no mapping and no placeholder,
        /// even when Optional is set.
        /// </summary>
        public DataTable ConnectedTrackNetwrok
        {
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.ConnectedTrackNetwrok;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadConnectedTrackNetwrok();
                }
                return dt;
            }
        }

        /// <summary>
        /// 产品类型组
        /// </summary>
        public List<StringEntry> ExpressModelGroup
        {
            // Maps each row's NAME into a StringEntry with only Name set.
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.ExpressModelGroup;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadExpressModelGroup();
                }
                var entities = new StringEntry[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new StringEntry
                    {
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                    };
                }
                List<StringEntry> list = entities.ToList();
                if (Optional)
                {
                    list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Maps destination rows to Destination models, including the postcode and phone expression
        /// columns as plain strings.
        /// </summary>
        public List<Destination> Destination
        {
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.Destination;
                }
                if (dt == null)

                {
                    dt = DataCache.LoadDestination();
                }
                var entities = new Destination[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entities[i] = new Destination
                    {
                        Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        PostcodeExpression = Converter.Convert<string>(dt.Rows[i]["POSTCODE_EXPRESSION"]),
                        PhoneExpression = Converter.Convert<string>(dt.Rows[i]["PHONE_EXPRESSION"]),
                        Code = Converter.Convert<string>(dt.Rows[i]["CODE"]),
                        Alias = Converter.Convert<string>(dt.Rows[i]["ALIAS"])
                    };
                }
                List<Destination> list = entities.ToList();
                if (Optional)
                {
                    list.Insert(0, new Destination { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
        /// <summary>
        /// 轨迹状态
        /// </summary>
        public List<StringEntry> TrackingConfig
        {
            // Lists tracking states from T_TRACKING_CONFIG with CODE as Value and NAME as Name. It
            // queries on every read and ignores Cache and Optional.
            get
            {
                DataTable dt = new DataTable();
                dt = DataRequest.Query("select t.code,t.name from T_TRACKING_CONFIG t");

                // One extra slot is reserved because the "none" entry is always present at index
                // 0, whatever Optional says. Each data row then goes one slot later. With three
                // rows this gives four entries, and rows 0 to 2 land in slots 1 to 3.
                var entities = new StringEntry[dt.Rows.Count + 1];
                entities[0] = new StringEntry { Value = "", Name = Language.Get("Lang.None") };
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var key = Converter.Convert<string>(dt.Rows[i]["CODE"]);
                    var value = Converter.Convert<string>(dt.Rows[i]["NAME"]);
                    entities[i + 1] = new StringEntry
                    {
                        Value = key,
                        Name = value
                    };
                }
                return entities.ToList();
            }
        }

        /// <summary>
        /// Returns a fixed list of six order tracking actions. Each pairs the member name of
        /// OrderTrackingAction, as text from nameof, with a localized label. The list is rebuilt on
        /// each read and ignores Optional.
        /// </summary>
        public List<StringEntry> Action
        {
            get
            {
                return new List<StringEntry>
                {
                    new StringEntry(nameof(OrderTrackingAction.INBOUND),  Language.Get("Lang.CheckIn")),
                    new StringEntry(nameof(OrderTrackingAction.OUTBOUND),  Language.Get("Lang.CheckOut")),
                    new StringEntry(nameof(OrderTrackingAction.SEND),Language.Get("Lang.SiteSending")),
                    new StringEntry(nameof(OrderTrackingAction.RECEIVE),Language.Get("Lang.SiteReceiving")),
                    new StringEntry(nameof(OrderTrackingAction.INTERCEPT),Language.Get("Lang.OrderIntercept")),
                    new StringEntry(nameof(OrderTrackingAction.UNPAID),Language.Get("Lang.Arrears"))
                };
            }
        }

        /// <summary>
        /// 订单轨迹
        /// </summary>
        public DataTable OrderTracks
        {
            // Returns the order track table with a "none" row always inserted at position 0,
            // whatever Optional says; only NAME is filled on that row.
            get
            {
                DataTable dt = null;
                if (Cache)
                {
                    dt = DataCache.OrderTrack;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadOrderTrack();
                }

                // No copy of the table is made here, so the new row goes into the table that
                // DataCache or the Load method returned.
                DataRow row = dt.NewRow();
                row["NAME"] = Language.Get("Lang.None");
                dt.Rows.InsertAt(row, 0);
                return dt;
            }
        }
        /// <summary>
        /// 轨迹List
        /// </summary>
        public List<OrderTrack> OrderTracksList
        {
            // Reads tracking configuration rows straight from the database, newest create_date
            // first. Each row becomes an OrderTrack built positionally from ID, CODE, NAME, ALIAS
            // and TRACKING_STATUS. No placeholder is added and Cache is not consulted.
            get
            {
                DataTable dt = new DataTable();
                dt = DataRequest.Query(@"  select t.id, t.code, t.name, t.alias, t.tracking_status
                                  from t_tracking_config t
                                 where 1 = 1
                                 order by t.create_date desc");
                var entities = new OrderTrack[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The constructor arguments follow the column order of the SELECT above, so
                    // changing either one means changing both.
                    entities[i] = new OrderTrack(Converter.Convert<int?>(dt.Rows[i]["ID"]), Converter.Convert<string>(dt.Rows[i]["CODE"]), Converter.Convert<string>(dt.Rows[i]["NAME"]), Converter.Convert<string>(dt.Rows[i]["ALIAS"]), Converter.Convert<int?>(dt.Rows[i]["TRACKING_STATUS"]));
                }
                return entities.ToList();
            }
        }

        /// <summary>
        /// 银行账户信息
        /// </summary>
        public List<StringEntry> BankAccount
        {
            // Builds eleven fixed entries from numbered language keys. Value comes from
            // "Lang.BankAccount.N" and Name from "Lang.BankAccountName.N" for N from 1 to 11. The
            // data therefore lives in the language resources, and adding a twelfth account means
            // adding a line here.
            get
            {
                List<StringEntry> list = (new StringEntry[] {
                    new StringEntry { Value =Language.Get("Lang.BankAccount.1"), Name=Language.Get("Lang.BankAccountName.1") },
                    new StringEntry { Value =Language.Get("Lang.BankAccount.2"), Name=Language.Get("Lang.BankAccountName.2") },
                    new StringEntry { Value =Language.Get("Lang.BankAccount.3"), Name=Language.Get("Lang.BankAccountName.3") },
                    new StringEntry { Value =Language.Get("Lang.BankAccount.4"), Name=Language.Get("Lang.BankAccountName.4") },
                    new StringEntry { Value =Language.Get("Lang.BankAccount.5"), Name=Language.Get("Lang.BankAccountName.5") },
                    new StringEntry { Value =Language.Get("Lang.BankAccount.6"), Name=Language.Get("Lang.BankAccountName.6") },
                    new StringEntry { Value =Language.Get("Lang.BankAccount.7"), Name=Language.Get("Lang.BankAccountName.7") },
                    new StringEntry { Value =Language.Get("Lang.BankAccount.8"), Name=Language.Get("Lang.BankAccountName.8") },
                    new StringEntry { Value =Language.Get("Lang.BankAccount.9"), Name=Language.Get("Lang.BankAccountName.9") },
                    new StringEntry { Value =Language.Get("Lang.BankAccount.10"), Name=Language.Get("Lang.BankAccountName.10") },
                    new StringEntry { Value =Language.Get("Lang.BankAccount.11"), Name=Language.Get("Lang.BankAccountName.11") }
                }).ToList();
                if (Optional)
                {
                    // The placeholder sets only Name, so its Value stays unset, unlike the eleven
                    // entries above.
                    list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
    }
}
