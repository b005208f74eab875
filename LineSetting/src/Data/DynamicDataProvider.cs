/*
 * Turns reference data into lists of model objects, or into DataTables, for callers to pick from.
 * Most getters follow one path. When Cache is true they first read a ready table from DataCache,
 * and they call the matching DataCache Load method when that yields null. They then copy each row
 * into a model through Converter.Convert. When Optional is true they put a localized "Lang.None"
 * placeholder at index 0. A few getters skip this path: they query the database through
 * DataRequest directly or build fixed lists from Language strings.
 */
using Core;
using Core.Proxy;
using LineSetting.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace LineSetting.Data
{
    /// <summary>
    /// Holds only the two flags, which each getter reads at the moment it runs, so changing a flag
    /// after construction changes the next result. Every getter does its work on each read: reading
    /// the same property twice repeats the cache lookup, Load call or query.
    /// </summary>
    public class DynamicDataProvider
    {

        /// <summary>
        /// Leaves Cache and Optional false, so getters go straight to the DataCache Load methods
        /// and add no placeholder entry. Site relies on this default for its inner lookup.
        /// </summary>
        public DynamicDataProvider()
        {  
        }

        /// <summary>
        /// Sets only Optional; Cache stays false until it is assigned.
        /// </summary>
        public DynamicDataProvider(bool option)
        {  
            this.Optional = option;
        }

        /// <summary>
        /// When true, each getter that uses DataCache first reads the matching DataCache property
        /// and calls the Load method only if that property is null. When false, the Load method is
        /// called on every read. Getters that query DataRequest directly or build fixed lists
        /// ignore this flag.
        /// </summary>
        public bool Cache { get; set; }

        /// <summary>
        /// When true, getters that honor it put an entry named by Language.Get("Lang.None") at
        /// index 0, with its other fields left at their defaults. With three loaded rows the result
        /// then has four entries. CostLableType, CostModel, ConnectedTrackNetwrok, TrackingConfig,
        /// Action, OrderTracks and OrderTracksList do not read it.
        /// </summary>
        public bool Optional { get; set; }

        /// <summary>
        /// Reads marks straight from t_merged_cost on each read, ignoring Cache and Optional.
        /// Returns null rather than an empty list when the query yields no table, so callers must
        /// check for null before using the result.
        /// </summary>
        public List<ExpressModel> CostLableType
        {
            get
            {
                DataTable dt = new DataTable();
                // distinct removes repeated marks and the where clause drops null marks, so no two
                // entries come from the same mark value.
                string sql0 = string.Format(@"SELECT distinct m.mark FROM t_merged_cost m where m.mark is not null");
                dt = DataRequest.Query(sql0);
                if (dt == null)
                {
                    return null;
                }
                // A table with zero rows gives a zero-length array and so an empty list, unlike
                // the null returned for a missing table.
                var models = new ExpressModel[dt.Rows.Count];

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The column is selected as lowercase mark but read as MARK. DataRow name
                    // lookup ignores case when no two columns differ only by case, so both names
                    // reach the same column.
                    models[i] = new ExpressModel()
                    {
                        Name = Converter.Convert<string>(dt.Rows[i]["MARK"])
                    };
                }
                var list = models.ToList();
                return list;
            }
        }

        /// <summary>
        /// Builds one entry per comma-separated piece of the cost.type value in t_config, queried
        /// on each read. For a value "A,B" the result has two entries built from "A" then "B".
        /// Split keeps empty pieces, so "A,,B" gives three pieces with an empty one in the middle.
        /// </summary>
        public List<ExpressModel> CostModel
        {
            get
            {
                DataTable dt = null;
                string sql = string.Format(@"select t.value from t_config t where t.key='cost.type'");

                // QueryOne must return a non-null string here, because Split is called on the
                // result with no check.
                string sys_value = DataRequest.QueryOne<string>(sql);
                string[] split = sys_value.Split(',');
                // The pieces pass through a temporary one-column table before they become models.
                // The table only holds them in order between the two loops.
                dt = new DataTable();

                // This column name must match the name read back in the second loop, or the row
                // indexer fails.
                dt.Columns.Add("Name", typeof(string));

                foreach (string i in split)
                {
                    DataRow dr = dt.NewRow();
                    dr["Name"] = Converter.Convert<string>(i);
                    dt.Rows.Add(dr);
                }


                // Rows are read back in the order they were added, so the result keeps the order
                // of the pieces in the config value.
                var models = new ExpressModel[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new ExpressModel()
                    {
                        Name = Converter.Convert<string>(dt.Rows[i]["Name"])
                    };
                }
                var list = models.ToList();
                return list;
            }
        }

        /// <summary>
        /// Maps each loaded row's ID, CODE, NAME and STATUS into a model. The table must have all
        /// four columns, since each value is fetched by column name.
        /// </summary>
        public List<ExpressModel> ExpressModel
        {
            get
            {
                DataTable dt = null;
                // A null result here, whether the cache is empty or Cache is false, leads to the
                // Load call below. Every cache-backed getter in this class uses this same two-step
                // lookup.
                if (Cache)
                {
                    dt = DataCache.ExpressModel;
                }
                if (dt == null)
                {
                    dt = DataCache.LoadExpressModel();
                }

                // The array is sized to the row count, so index i of the result matches row i of
                // the table until a placeholder is inserted.
                var models = new ExpressModel[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new ExpressModel()
                    {
						Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
						Code = Converter.Convert<string>(dt.Rows[i]["CODE"]),
						Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
						Status = Converter.Convert<int?>(dt.Rows[i]["STATUS"])
                    };
                }
                var list = models.ToList();
                if (Optional)
                {
                    // Insert shifts every loaded model up by one, so with Optional set the first
                    // real entry sits at index 1.
                    list.Insert(0, new ExpressModel() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }
        /// <summary>
        /// Returns the table itself instead of models. With Optional set, a new row with only NAME
        /// filled is inserted at position 0 of that table.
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

                if (Optional)
                {
                    // NewRow takes the table's schema, so NAME must be a column; the placeholder's
                    // other columns keep their defaults. InsertAt edits the table instance that
                    // DataCache returned, rather than a copy made here.
                    DataRow dr = dt.NewRow();
                    dr["NAME"] = Language.Get("Lang.None");
                    dt.Rows.InsertAt(dr, 0);
                }
                return dt;
            }
        }

        /// <summary>
        /// Maps thirteen columns into Organization models. TYPE and STATUS convert to short, and
        /// CREATE_DATE and MODIFY_DATE convert to DateTime.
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

                var models = new Organization[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new Organization()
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
                var list = models.ToList();

                if (Optional)
                {
                    list.Insert(0, new Organization() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Keeps only the organizations whose Type equals 3, then applies this instance's Optional
        /// flag to the filtered list.
        /// </summary>
        public List<Organization> Site
        {
            get
            {
                // The inner provider comes from the parameterless constructor, so it ignores this
                // instance's Cache and Optional. It always calls DataCache.LoadOrganization and
                // never adds a placeholder of its own, so the only None entry is the one added
                // below.
                var list = new DynamicDataProvider().Organization.Where(item => item.Type == 3).ToList();
                if (Optional)
                {
                    list.Insert(0, new Organization() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// STATUS converts to short? here, while Organization, ServiceType and Price convert it to
        /// short.
        /// </summary>
        public List<ServiceProvider> ServiceProvider
        {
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

                // Same mapping pattern as Organization: one model per row, in table order, before
                // the optional placeholder.
                var models = new ServiceProvider[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new ServiceProvider()
                    {
                        Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        Address = Converter.Convert<string>(dt.Rows[i]["ADDRESS"]),
                        Contact = Converter.Convert<string>(dt.Rows[i]["CONTACT"]),
                        Phone = Converter.Convert<string>(dt.Rows[i]["PHONE"]),
                        Account = Converter.Convert<string>(dt.Rows[i]["ACCOUNT"]),
                        Status = Converter.Convert<short?>(dt.Rows[i]["STATUS"]),
                        Memo = Converter.Convert<string>(dt.Rows[i]["MEMO"])
                    };
                }
                var list = models.ToList();
                if (Optional)
                {
                    list.Insert(0, new ServiceProvider() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Only the TYPE column is mapped. The placeholder therefore sets Type rather than Name,
        /// since Type is the only field this getter fills.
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

                var models = new ReplenishmentType[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new ReplenishmentType()
                    {
                        Type = Converter.Convert<string>(dt.Rows[i]["TYPE"])
                    };
                }
                var list = models.ToList();
                if (Optional)
                {
                    list.Insert(0, new ReplenishmentType() { Type = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// MODIFY_DATE converts to string here while CREATE_DATE converts to DateTime, so
        /// ModifyDate on these models holds text.
        /// </summary>
        public List<ServiceType> ServiceType
        {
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

                var models = new ServiceType[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new ServiceType()
                    {
                        Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        CreateUser = Converter.Convert<string>(dt.Rows[i]["CREATE_USER"]),
                        CreateDate = Converter.Convert<DateTime>(dt.Rows[i]["CREATE_DATE"]),
                        ModifyUser = Converter.Convert<string>(dt.Rows[i]["MODIFY_USER"]),
                        ModifyDate = Converter.Convert<string>(dt.Rows[i]["MODIFY_DATE"]),
                        Status = Converter.Convert<short>(dt.Rows[i]["STATUS"]),
                        Memo = Converter.Convert<string>(dt.Rows[i]["MEMO"]),
                        ApiCode = Converter.Convert<string>(dt.Rows[i]["API_CODE"])
                    };
                }
                var list = models.ToList();
                if (Optional)
                {
                    list.Insert(0, new ServiceType() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Maps NAME, DESCRIPTION and RULE text plus the audit columns. No STATUS column is read,
        /// so the loaded table need not have one.
        /// </summary>
        public List<SortingRule> SortingRule
        {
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

                var models = new SortingRule[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new SortingRule()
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
                var list = models.ToList();
                if (Optional)
                {
                    list.Insert(0, new SortingRule() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Maps fee, discount and audit columns into Price models. CUSTOMS_FEE, FUEL_FEE and
        /// DISCOUNT convert to decimal?.
        /// </summary>
        public List<Price> Price
        {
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

                var models = new Price[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new Price()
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
                var list = models.ToList();
                if (Optional)
                {
                    list.Insert(0, new Price() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Uses the same Price model and the same eleven-column mapping as Price, but reads from
        /// DataCache.SupplierCost and LoadSupplierCost. Both tables must therefore carry the same
        /// column names.
        /// </summary>
        public List<Price> SupplierCost
        {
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

                var models = new Price[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new Price()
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
                var list = models.ToList();
                if (Optional)
                {
                    list.Insert(0, new Price() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Maps NAME and EXCHANGE_RATE only. The placeholder's ExchangeRate stays at its default.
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

                var models = new Currency[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new Currency()
                    {
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        ExchangeRate = Converter.Convert<decimal?>(dt.Rows[i]["EXCHANGE_RATE"])
                    };
                }
                var list = models.ToList();

                if (Optional)
                {
                    list.Insert(0, new Currency() { Name = Language.Get("Lang.None") });
                }

                return list;
            }
        }

        /// <summary>
        /// Builds key/value entries whose display name comes from the language resources rather
        /// than from the table.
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
                // A growable list is used instead of a fixed array because skipped rows make the
                // final count unknown in advance.
                List<KeyValueEntry> list = new List<KeyValueEntry>();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string key = Converter.Convert<string>(dt.Rows[i]["KEY"]);
                    string value = Converter.Convert<string>(dt.Rows[i]["VALUE"]);
                    // The lookup key is built from the row's KEY: KEY "abc" looks up
                    // "Lang.Enum.Config.abc". Rows whose lookup gives null or empty text are
                    // skipped, so the result can be shorter than the table.
                    string name = Language.Get("Lang.Enum.Config." + key);
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    list.Add(new KeyValueEntry() { Key = key, Value = value, Name = name });
                }
                if (Optional)
                {
                    // The placeholder's Key and Value stay unset; only Name is filled.
                    list.Insert(0, new KeyValueEntry() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// ID converts to string here, not to int? as in most other getters. The placeholder sets
        /// Id to null explicitly.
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

                var models = new User[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new User()
                    {
                        Id = Converter.Convert<string>(dt.Rows[i]["ID"]),
                        Account = Converter.Convert<string>(dt.Rows[i]["ACCOUNT"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"])
                    };
                }
                var list = models.ToList();
                if (Optional)
                {
                    list.Insert(0, new User() { Id = null, Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Reads client rows into Customer models, taking MANAGER_NAME as a column already present
        /// in the loaded table.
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

                // One Customer per row, mapped by column name, so each of the six named columns
                // must exist.
                var models = new Customer[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new Customer()
                    {
                        Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        Email = Converter.Convert<string>(dt.Rows[i]["EMAIL"]),
                        MobilePhone = Converter.Convert<string>(dt.Rows[i]["MOBILE_PHONE"]),
                        ManagerName = Converter.Convert<string>(dt.Rows[i]["MANAGER_NAME"]),
                        CreateDate = Converter.Convert<DateTime>(dt.Rows[i]["CREATE_DATE"])
                    };
                }
                var list = models.ToList();
                if (Optional)
                {
                    list.Insert(0, new Customer() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Returns the list object that DataCache yields without copying it. The placeholder is
        /// inserted into that same list object.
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
                if (Optional)
                {
                    // This is the only null check in this getter. A null list is returned as it
                    // is, with or without Optional.
                    if(list != null)
                        list.Insert(0, new ServiceProviderConnectionMessage() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Returns the cached or freshly loaded table unchanged; Optional is not applied and no
        /// placeholder row is added.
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
        /// Maps only NAME into StringEntry. Value stays unset on loaded entries and on the
        /// placeholder.
        /// </summary>
        public List<StringEntry> ExpressModelGroup
        {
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

                var models = new StringEntry[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new StringEntry()
                    {
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"])
                    };
                }
                var list = models.ToList();
                if (Optional)
                {
                    list.Insert(0, new StringEntry() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Maps ID, NAME, CODE and ALIAS plus the postcode and phone expressions. The expressions
        /// are carried as plain strings and are not parsed or checked here.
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
                var dests = new Destination[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dests[i] = new Destination()
                    {
                        Id = Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Name = Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        PostcodeExpression = Converter.Convert<string>(dt.Rows[i]["POSTCODE_EXPRESSION"]),
                        PhoneExpression = Converter.Convert<string>(dt.Rows[i]["PHONE_EXPRESSION"]),
                        Code = Converter.Convert<string>(dt.Rows[i]["CODE"]),
                        Alias = Converter.Convert<string>(dt.Rows[i]["ALIAS"])
                    };
                }

                var list = dests.ToList();
                if (Optional)
                {
                    list.Insert(0, new Destination() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

        /// <summary>
        /// Queries T_TRACKING_CONFIG directly on each read, ignoring Cache and Optional. The result
        /// always starts with a None entry whose Value is an empty string.
        /// </summary>
        public List<StringEntry> TrackingConfig
        {
            get
            {
                string sql = @"select t.code,t.name from T_TRACKING_CONFIG t";
                DataTable dt = DataRequest.Query(sql);
                // The array has one extra slot for the None entry, so row i lands at slot i+1.
                // With two rows the result has three entries: the None entry, then both rows in
                // query order.
                StringEntry[] enums = new StringEntry[dt.Rows.Count + 1];
                enums[0] = new StringEntry() { Value = "", Name = Language.Get("Lang.None") };
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string value = Converter.Convert<string>(dt.Rows[i]["CODE"]);
                    string name = Converter.Convert<string>(dt.Rows[i]["NAME"]);
                    enums[i + 1] = new StringEntry() { Value = value, Name = name };
                }
                return enums.ToList();
            }
        }

        /// <summary>
        /// A fixed list of six entries. The codes are literal strings and only the names come from
        /// Language, so the codes are the same in every language. Cache and Optional have no effect
        /// here.
        /// </summary>
        public List<StringEntry> Action
        {
            get
            {
                List<StringEntry> list = new List<StringEntry>();
                list.Add(new StringEntry("INBOUND", Language.Get("Lang.CheckIn")
                ));
                list.Add(new StringEntry("OUTBOUND", Language.Get("Lang.CheckOut")
                ));
                list.Add(new StringEntry("SEND", Language.Get("Lang.SiteSending")
                ));
                list.Add(new StringEntry("RECEIVE", Language.Get("Lang.SiteReceiving")
                ));
                list.Add(new StringEntry("INTERCEPT", Language.Get("Lang.OrderIntercept")
                ));
                list.Add(new StringEntry("UNPAID", Language.Get("Lang.Arrears")
                ));
                return list;
            }
        }
        /// <summary>
        /// Always inserts a None row at position 0, whatever Optional is set to. The loaded table
        /// must have a NAME column.
        /// </summary>
        public DataTable OrderTracks
        {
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

                // The row is inserted into the table instance obtained above, not into a copy made
                // here.
                DataRow dr = dt.NewRow();
                dr["NAME"] = Language.Get("Lang.None");
                dt.Rows.InsertAt(dr, 0);
                return dt;
            }
        }

        /// <summary>
        /// Queries t_tracking_config directly on each read and adds no None entry; Cache and
        /// Optional are ignored.
        /// </summary>
        public List<OrderTrack> OrderTracksList
        {
            get
            {
                // where 1 = 1 filters nothing, so every row is returned, newest create_date first.
                string sql = @"  select t.id, t.code, t.name, t.alias, t.tracking_status
                                  from t_tracking_config t
                                 where 1 = 1
                                 order by t.create_date desc";
                DataTable dt = DataRequest.Query(sql);
                OrderTrack[] orderArr = new OrderTrack[dt.Rows.Count];

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Values go to the OrderTrack constructor by position in this order: ID, CODE,
                    // NAME, ALIAS, TRACKING_STATUS.
                    orderArr[i] = new OrderTrack(
                        Converter.Convert<int?>(dt.Rows[i]["ID"]),
                        Converter.Convert<string>(dt.Rows[i]["CODE"]),
                        Converter.Convert<string>(dt.Rows[i]["NAME"]),
                        Converter.Convert<string>(dt.Rows[i]["ALIAS"]),
                        Converter.Convert<int?>(dt.Rows[i]["TRACKING_STATUS"]));
                }

                var list = orderArr.ToList();
                return list;
            }
        }

        /// <summary>
        /// Eleven fixed entries whose Value and Name both come from language keys numbered 1 to 11;
        /// nothing here reads the database. With Optional set, the None entry goes first, giving
        /// twelve entries.
        /// </summary>
        public List<StringEntry> BankAccount
        {
            get
            {
                StringEntry[] bankAccounts = {
                                                  new StringEntry(){ Value = Language.Get("Lang.BankAccount.1"),Name = Language.Get("Lang.BankAccountName.1")},
                                                  new StringEntry(){ Value = Language.Get("Lang.BankAccount.2"),Name = Language.Get("Lang.BankAccountName.2")},
                                                  new StringEntry(){ Value = Language.Get("Lang.BankAccount.3"),Name = Language.Get("Lang.BankAccountName.3")},
                                                  new StringEntry(){ Value = Language.Get("Lang.BankAccount.4"),Name = Language.Get("Lang.BankAccountName.4")},
                                                  new StringEntry(){ Value = Language.Get("Lang.BankAccount.5"),Name = Language.Get("Lang.BankAccountName.5")},
                                                  new StringEntry(){ Value = Language.Get("Lang.BankAccount.6"),Name = Language.Get("Lang.BankAccountName.6")},
                                                  new StringEntry(){ Value = Language.Get("Lang.BankAccount.7"),Name = Language.Get("Lang.BankAccountName.7")},
                                                  new StringEntry(){ Value = Language.Get("Lang.BankAccount.8"),Name = Language.Get("Lang.BankAccountName.8")},
                                                  new StringEntry(){ Value = Language.Get("Lang.BankAccount.9"),Name = Language.Get("Lang.BankAccountName.9")},
                                                  new StringEntry(){ Value = Language.Get("Lang.BankAccount.10"),Name = Language.Get("Lang.BankAccountName.10")},
                                                  new StringEntry(){ Value = Language.Get("Lang.BankAccount.11"),Name = Language.Get("Lang.BankAccountName.11")},
                                              };
                // The array initializer fixes the order, so entry n sits at index n-1 before the
                // optional insert shifts it by one.
                var list = bankAccounts.ToList();
                if (Optional)
                {
                    list.Insert(0, new StringEntry() { Name = Language.Get("Lang.None") });
                }
                return list;
            }
        }

    }
}
