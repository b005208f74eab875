using Core.Proxy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Primary.Data
{
    /// <summary>
    /// The work order types (t_work_order_type), for the work order pages and windows, and the
    /// storage block types (t_storage_block_type), for the storage block page.
    /// </summary>
    public partial class DynamicDataProvider
    {
        public List<Models.IntEntry> WorkOrderType
        {
            get
            {
                DataTable dataTable = DataRequest.Query("select t.id, t.name from t_work_order_type t order by t.id");
                var list = new List<Models.IntEntry>();
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        list.Add(new Models.IntEntry { Value = Converter.Convert<int?>(row["ID"]), Name = Converter.Convert<String>(row["NAME"]) });
                    }
                }
                if (this.Optional)
                    list.Insert(0, new Models.IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }

        public List<Models.IntEntry> ContainerTypes
        {
            get
            {
                DataTable dataTable = DataRequest.Query("select t.id, t.name from t_storage_block_type t order by t.id");
                var list = new List<Models.IntEntry>();
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        list.Add(new Models.IntEntry { Value = Converter.Convert<int?>(row["ID"]), Name = Converter.Convert<String>(row["NAME"]) });
                    }
                }
                return list;
            }
        }
    }

    /// <summary>
    /// The work order states a search can pick (10, 11, 20 and 30: every state but 0, as the
    /// dashboard counts them in Wrapper's IndexViewModel), labelled as
    /// ResourceUtils.Status("WorkOrderStatus", value) shows them in the grids.
    /// </summary>
    public partial class EnumProvider
    {
        public List<Models.IntEntry> WorkOrderStatusNotIn0
        {
            get
            {
                var entry = new[] { 10, 11, 20, 30 }.Select(i => new Models.IntEntry { Value = i, Name = Language.Get("Lang.Status.WorkOrderStatus." + i) }).ToList();
                if (Optional)
                    entry.Insert(0, new Models.IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }
    }
}
