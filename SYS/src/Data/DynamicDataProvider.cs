/*
 * Turns cached or freshly queried tables into tables and lists ready for binding, one property per
 * kind of data. Each getter does its work on every read; nothing is stored on the provider. With
 * Cache set, Role, Organization, User and Client first try the matching DataCache table and fall
 * back to its loader while that table is null; with Cache off they always query through the
 * loader, which also refreshes the cache. With Optional set, Role, Organization, Site, User and
 * Client put a placeholder carrying the localized none text first.
 */
using Core.Proxy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SYS.Models;

namespace SYS.Data
{
    /// <summary>
    /// 动态数据提供类
    /// </summary>
    public class DynamicDataProvider
    {
        public DynamicDataProvider() { }
        /// <summary>
        /// Sets only Optional; Cache stays false, so getters on such a provider always query.
        /// </summary>
        public DynamicDataProvider(bool option) { this.Optional = option; }
        public bool Cache { get; set; }
        public bool Optional { get; set; }
        


        /// <summary>
        /// 账单类型
        /// </summary>
        public List<ExpressModel> CostLableType
        {
            get
            {
                DataTable dataTable = new DataTable();
                // Runs a fresh query on every read and ignores Cache and Optional; each distinct
                // non-null mark becomes one entry carrying only a Name.
                dataTable = DataRequest.Query(string.Format("SELECT distinct m.mark FROM t_merged_cost m where m.mark is not null"));
                // A null table gives a null result rather than an empty list, so bindings must
                // allow null.
                if(dataTable == null)
                {
                    return null;
                }

                var data = new List<ExpressModel>();
                for(int i=0;i< dataTable.Rows.Count;i++)
                {
                    var dataRow = dataTable.Rows[i];
                    data.Add(new ExpressModel() { Name = dataRow["mark"].Convert<string>() });
                }
                return data;
            }
        }
        
        
        /// <summary>
        /// 费用模板
        /// (状态为启用的)
        /// </summary>
        public List<ExpressModel> CostModel
        {
            get
            {
                DataTable dt = null;
                // The configured value is one comma-separated string; e.g. A,B yields two models
                // named A and B in that order. Parts are used as they are, with no trimming.
                string[] nameGroup = DataRequest.QueryOne<string>("select t.value from t_config t where t.key='cost.type'").Split(',');
                dt = new DataTable();
                // The column is named Name but read below as NAME; DataTable column lookup falls
                // back to a case-insensitive match, which lets that read succeed.
                dt.Columns.Add("Name", typeof(string));
                foreach (var name in nameGroup)
                {
                    var row = dt.NewRow();
                    row["Name"] = name.Convert<String>();
                    dt.Rows.Add(row);
                }

                var models = new ExpressModel[dt.Rows.Count];
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new ExpressModel
                    {
                        Name = dt.Rows[i]["NAME"].Convert<string>()
                    };
                }

                return models.ToList();
            }
        }

        /// <summary>
        /// 角色
        /// </summary>
        public DataTable Role
        {
            get
            {
                DataTable dt = null;

                // The cached table is used only when Cache is set and a load has already stored
                // it; otherwise LoadRole runs synchronously on the calling thread.
                if (this.Cache)
                    dt = DataCache.Role;
                if (dt == null)
                    dt = DataCache.LoadRole();
                if (this.Optional)
                {
                    // Copying keeps the placeholder row out of the shared DataCache.Role table,
                    // which other providers also hand out.
                    dt = dt.Copy();
                    // The new row has only NAME filled, so bindings on its ID or other columns see
                    // DBNull.
                    var row = dt.NewRow();
                    row["NAME"] = Language.Get("Lang.None");
                    dt.Rows.InsertAt(row, 0);
                }
                return dt;
            }
        }
         
        /// <summary>
        /// 组织
        /// </summary>
        public List<Organization> Organization
        {
            get
            {
                DataTable dt = null;
                if (this.Cache)
                    dt = DataCache.Organization;
                if (dt == null)
                    dt = DataCache.LoadOrganization();
                var models = new Organization[dt.Rows.Count];
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new Organization
                    {
                        Id = dt.Rows[i]["ID"].Convert<int?>(),
                        Name = dt.Rows[i]["NAME"].Convert<string>(),
                        Alias = dt.Rows[i]["ALIAS"].Convert<string>(),
                        Type = dt.Rows[i]["TYPE"].Convert<short>(),
                        Address = dt.Rows[i]["ADDRESS"].Convert<string>(),
                        Contact = dt.Rows[i]["CONTACT"].Convert<string>(),
                        Phone = dt.Rows[i]["PHONE"].Convert<string>(),
                        CreateUser = dt.Rows[i]["CREATE_USER"].Convert<string>(),
                        CreateDate = dt.Rows[i]["CREATE_DATE"].Convert<DateTime>(),
                        ModifyUser = dt.Rows[i]["MODIFY_USER"].Convert<string>(),
                        ModifyDate = dt.Rows[i]["MODIFY_DATE"].Convert<DateTime>(),
                        Status = dt.Rows[i]["STATUS"].Convert<short>(),
                        Memo = dt.Rows[i]["MEMO"].Convert<string>()
                    };
                }

                var list = models.ToList();
                if (this.Optional)
                {
                    // The placeholder has no Id, so consumers can recognize the none choice by its
                    // null Id.
                    list.Insert(0, new Organization { Name = Language.Get("Lang.None") });
                }

                return list;
            }
        }

        /// <summary>
        /// 网点
        /// </summary>
        public List<Organization> Site
        {
            get
            {
                // The fresh provider has Cache and Optional both false, so organizations are
                // always re-queried and the inner list has no placeholder; the placeholder is
                // added once, after filtering, only if this provider is Optional.
                var list = new DynamicDataProvider().Organization.Where(item => item.Type == 3).ToList();
                if (this.Optional)
                {
                    list.Insert(0, new Organization { Name = Language.Get("Lang.None") });
                }

                return list;
            }
        }
        
        /// <summary>
        /// 用户
        /// </summary>
        public List<User> User
        {
            get
            {
                DataTable dt = null;

                if (this.Cache)
                    dt = DataCache.User;
                if (dt == null)
                    dt = DataCache.LoadUser();
                var models = new User[dt.Rows.Count];
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    models[i] = new User
                    {
                        Id = dt.Rows[i]["ID"].Convert<string>(),
                        Account = dt.Rows[i]["ACCOUNT"].Convert<string>(),
                        Name = dt.Rows[i]["NAME"].Convert<string>()
                    };
                }

                var list = models.ToList();
                if (this.Optional)
                    list.Insert(0, new User { Id = null, Name = Language.Get("Lang.None") });
                return list;
            }
        }

        /// <summary>
        /// 客户
        /// </summary>
        public List<Customer> Client
        {
            get
            {
                DataTable dt = null;

                if (this.Cache)
                    dt = DataCache.Client;
                if (dt == null)
                    dt = DataCache.LoadClient();
                var models = new Customer[dt.Rows.Count];
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    // Only six of the selected client columns are copied into each Customer; the
                    // rest remain only in the DataTable.
                    models[i] = new Customer
                    {
                        Id = dt.Rows[i]["ID"].Convert<int?>(),
                        Name = dt.Rows[i]["NAME"].Convert<string>(),
                        Email = dt.Rows[i]["EMAIL"].Convert<string>(),
                        MobilePhone = dt.Rows[i]["MOBILE_PHONE"].Convert<string>(),
                        ManagerName = dt.Rows[i]["MANAGER_NAME"].Convert<string>(),
                        CreateDate = dt.Rows[i]["CREATE_DATE"].Convert<DateTime>()
                    };
                }

                var list = models.ToList();
                if (this.Optional)
                    list.Insert(0, new Customer {  Name = Language.Get("Lang.None") });
                return list;
            }
        }
                

        /// <summary>
        /// 物流动作
        /// </summary>
        public List<StringEntry> Action
        {
            get
            {
                // Fixed list pairing action codes with localized labels; it ignores Cache and
                // Optional, and Language.Get runs again on each read.
                var list = new List<StringEntry>
                {
                    new StringEntry("INBOUND", Language.Get("Lang.CheckIn")),
                    new StringEntry("OUTBOUND", Language.Get("Lang.CheckOut")),
                    new StringEntry("SEND", Language.Get("Lang.SiteSending")),
                    new StringEntry("RECEIVE", Language.Get("Lang.SiteReceiving")),
                    new StringEntry("INTERCEPT", Language.Get("Lang.OrderIntercept")),
                    new StringEntry("UNPAID", Language.Get("Lang.Arrears"))
                };
                return list;
            }
        }
    }
}
