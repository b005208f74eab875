/*
 * Looks up display names for depot and warehouse codes by scanning the shared AppData lists in
 * order and returning the name of the first entry whose code matches.
 */
using Primary.Data;
using Primary.Models;

namespace Primary.Utils
{
    public class CommonUtils
    {
        public static string GetDepotNameByCode(string aDepotCode)
        {
            foreach (var obj in AppData.DepotList)
            {
                if (obj.code == aDepotCode)
                    return obj.name;
            }

            // An unknown code gives an empty string rather than null. The warehouse lookup below
            // does the same.
            return "";
        }

        public static string GetWarehouseNameByCode(string aDepotCode)
        {
            foreach (var obj in AppData.WarehouseList)
            {
                if (obj.code == aDepotCode)
                    return obj.name;
            }

            return "";
        }
    }
}
