/*
 * Keeps a key-value settings store that SerializeUtils persists as a single AppDictionary. Each
 * Save reloads, edits and rewrites the whole dictionary, and each Get reloads it, so nothing is
 * held in memory between calls.
 */
using System;
using Core.Proxy;
using Primary.Models;

namespace Primary.Utils
{
    public class ConstantCache
    {
        /// <summary>
        /// Read-modify-write of the whole stored AppDictionary. Any exception is swallowed and
        /// reported as false.
        /// </summary>
        public static bool Save(string key, object value)
        {
            try
            {
                var m = SerializeUtils.Deserialize<AppDictionary>();
                if (m == null) m = new AppDictionary();

                m.Setting[key] = value;

                SerializeUtils.Serialize(m);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when nothing is stored or reading fails. Any exception, including one
        /// thrown by the Setting indexer for a missing key, also gives null.
        /// </summary>
        public static object Get(string key)
        {
            try
            {
                var m = SerializeUtils.Deserialize<AppDictionary>();
                if (m == null) return null;
                return m.Setting?[key];
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
