using Newtonsoft.Json.Linq;
using Primary.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Primary.Utils.PermissionListUtils
{
    /// <summary>
    /// The permission groups of the role editor: the module map (group → permission names) read
    /// from the backend's /data/config/module, and a role's permissions laid over it.
    /// </summary>
    public class PermissionListUtil
    {
        private static Dictionary<string, List<string>> _map = new Dictionary<string, List<string>>();

        /// <summary>
        /// Keeps the module map; each group's value is a list of permission names, or one
        /// comma-separated text. A null map leaves no groups.
        /// </summary>
        public static void InitPermissionListMap(Dictionary<string, object> modules)
        {
            var map = new Dictionary<string, List<string>>();
            if (modules != null)
            {
                foreach (var module in modules)
                {
                    map[module.Key] = Names(module.Value);
                }
            }
            _map = map;
        }

        /// <summary>
        /// Every group of the module map with its permissions, each ticked when the role's
        /// comma-separated permission text names it.
        /// </summary>
        public static Dictionary<string, ObservableCollection<Permission>> GetAllpermissionDic(string permission)
        {
            var granted = new HashSet<string>((permission ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()));
            var result = new Dictionary<string, ObservableCollection<Permission>>();
            foreach (var group in _map)
            {
                result[group.Key] = new ObservableCollection<Permission>(
                    group.Value.Select(name => new Permission { Name = name, IsSelected = granted.Contains(name) }));
            }
            return result;
        }

        private static List<string> Names(object value)
        {
            if (value == null)
                return new List<string>();
            if (value is string text)
                return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToList();
            return JToken.FromObject(value).Values<string>().ToList();
        }
    }
}
