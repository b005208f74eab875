/*
 * Maps a grid identifier to its saved column list; the getter creates an empty dictionary on
 * demand, so Setting never reads as null, even after null is assigned.
 */
using System;
using System.Collections.Generic;

namespace BRIVABEX.Models.Settings
{
    [Serializable]
    public class ColumnSettingModel
    {
        private Dictionary<string, List<Column>> _setting;
        public Dictionary<string, List<Column>> Setting
        {
            get
            {
                if (_setting == null)
                {
                    _setting = new Dictionary<string, List<Column>>();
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
