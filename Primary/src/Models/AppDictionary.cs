using System;
using System.Collections.Generic;

namespace Primary.Models
{
    /// <summary>
    /// The saved key/value settings of Utils/ConstantCache, stored whole through SerializeUtils.
    /// </summary>
    [Serializable]
    public class AppDictionary
    {
        private Dictionary<string, object> _setting;

        /// <summary>
        /// Never null: a dictionary read back without one gets an empty one on first read.
        /// </summary>
        public Dictionary<string, object> Setting
        {
            get
            {
                if (_setting == null)
                {
                    _setting = new Dictionary<string, object>();
                }
                return _setting;
            }
            set
            {
                _setting = value;
            }
        }
    }
}
