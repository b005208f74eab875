/*
 * Edits the outbound bag-number rules kept in the shared order-input pre-settings. Load rebuilds
 * the grid table Data with seven columns and copies in every stored rule row whose BagType is
 * "Out". AddLine and DeleteLine then edit that table in place. Add, which SaveCommand is bound to,
 * turns each grid row into an anchored regular expression plus a localized description, replaces
 * the stored "Out" rows with them, saves the settings and closes the dialog. The field site is set
 * only by Load, so Load must run before a save; otherwise rows are matched and written under an
 * empty BagType.
 */
using BRIVABEX.Models.Settings;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Models.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Primary.ViewModels.OM
{
    public class OutSettingViewModel : NotificationObject
    {
        public DelegateCommand DeleteLineCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand<System.Windows.Window> SaveCommand { get; private set; }
        public DelegateCommand<System.Windows.Window> CloseCommand { get; private set; }
        public DelegateCommand LoadCommand { get; private set; }
        private DataRowView _row;
        /// <summary>
        /// Current grid row. Setting a non-null row copies its Description cell into Description;
        /// setting null leaves Description as it was.
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                if (_row != null)
                {
                    Description = Core.Proxy.Converter.Convert<string>(_row["Description"]);
                }
                RaisePropertyChanged("Row");
                RaisePropertyChanged("Editable");
            }
        }

        private DataTable _data;
        public DataTable Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        private string _description;
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private string _alphabetlength;
        public string AlphabetLength
        {
            get
            {
                return _alphabetlength;
            }
            set
            {
                _alphabetlength = value;
                RaisePropertyChanged("alphabetlength");
            }
        }

        private string _digitLength;
        public string DigitLength
        {
            get
            {
                return _digitLength;
            }
            set
            {
                _digitLength = value;
                RaisePropertyChanged("DigitLength");
            }
        }

        public bool _isselected;
        public bool IsSelected
        {
            get
            {
                return _isselected;
            }
            set
            {
                _isselected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Starts as "Visible". Add stores IsChecked into the settings only while this value is not
        /// "Collapsed".
        /// </summary>
        private string _visiIn = "Visible";
        public string VisiIn
        {
            get
            {
                return _visiIn;
            }
            set
            {
                _visiIn = value;
                RaisePropertyChanged("VisiIn");
            }
        }

        /// <summary>
        /// BagType value that Load filters on and that Add writes into every saved row. It stays
        /// empty until Load sets it to "Out".
        /// </summary>
        string site = "";

        private string _bagNumber;
        public string BagNumber
        {
            get
            {
                return _bagNumber;
            }
            set
            {
                _bagNumber = value;
                RaisePropertyChanged("BagNumber");
            }
        }

        private string _bagRule;
        public string BagRule
        {
            get
            {
                return _bagRule;
            }
            set
            {
                _bagRule = value;
                RaisePropertyChanged("BagRule");
            }
        }

        /// <summary>
        /// Mirrors the settings flag IsReadOutVoice: Load reads it and Add writes it back.
        /// </summary>
        private bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
        /// <summary>
        /// Data starts here as an empty table with no columns. Load defines the schema that
        /// AddLine, DeleteLine and Add index by column name.
        /// </summary>
        public OutSettingViewModel()
        {
            LoadCommand = new DelegateCommand(Load);
            SaveCommand = new DelegateCommand<System.Windows.Window>(Add);
            CloseCommand = new DelegateCommand<System.Windows.Window>(CloseWindown);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            this.Data = new DataTable();
        }

        public void DeleteLine()
        {
            List<DataRow> RemoveRows = new List<DataRow>(); //for checking selected 
            foreach (DataRow dr in this.Data.Rows)
            {
                if (Convert.ToBoolean(dr["IsSelected"]) == true)
                {
                    RemoveRows.Add(dr);
                }
            }

            // Rows are gathered first and removed in a second pass, because removing from Rows
            // while a foreach enumerates it throws.
            foreach (DataRow dr in RemoveRows)
            {
                this.Data.Rows.Remove(dr);
            }
        }

        public void AddLine()
        {
            DataRow dr = this.Data.NewRow();
            dr["IsSelected"] = false;
            this.Data.Rows.Add(dr);
            // ToTable returns a new table with the same rows, so assigning it goes through the
            // Data setter and raises the change notification for bound views.
            this.Data = this.Data.DefaultView.ToTable();
        }

        public void Load()
        {
            try
            {
                // The table is rebuilt on each load. The column order must match the stored rule
                // table, because rows are copied in by position through ItemArray below.
                this.Data = new DataTable();
                this.Data.Columns.Add("IsSelected", typeof(bool));
                this.Data.Columns.Add("Name", typeof(string));
                this.Data.Columns.Add("AlphabetLength", typeof(string));
                this.Data.Columns.Add("DigitLength", typeof(string));
                this.Data.Columns.Add("BagType", typeof(string));
                this.Data.Columns.Add("BagRule", typeof(string));
                this.Data.Columns.Add("Description", typeof(string));
                var SettingsData = Core.Proxy.SerializeUtils.Get<OrderInputPreSettingModel>();
                IsChecked = SettingsData.IsReadOutVoice;
                site = "Out";
                if (SettingsData.BagNumData == null)
                {
                    BagNumber = "";
                }
                if (SettingsData.BagRuleData == null)
                {
                    BagRule = "";
                }
                else
                {
                    try
                    {
                        // Only rules tagged with this site are shown. Rows for other BagType
                        // values stay in the stored table, and Add leaves them alone as well.
                        List<DataRow> list = SettingsData.BagRuleData.AsEnumerable().Where(i => i["BagType"].ToString() == site).ToList();
                        if (list.Count > 0)
                        {
                            foreach (DataRow dr in list)
                            {
                                // ItemArray copies values by position. This relies on the stored
                                // table having the same layout as Data, which Add ensures by
                                // cloning Data whenever the stored table is empty.
                                this.Data.Rows.Add(dr.ItemArray);
                            }
                        }
                    }
                    catch
                    {
                        // Any failure while filtering or copying drops the rule table from the
                        // loaded settings object instead of showing an error. Rows copied before
                        // the failure stay in Data.
                        SettingsData.BagRuleData = null;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs for SaveCommand with the dialog window as argument. It rebuilds this site's stored
        /// rules from the grid, updates the voice flag, persists the settings and closes the dialog
        /// with a positive result.
        /// </summary>
        public void Add(System.Windows.Window win)
        {
            try
            {
                //Save PreSettings
                var SettingsData = Core.Proxy.SerializeUtils.Get<OrderInputPreSettingModel>();
                if (SettingsData.BagRuleData == null)
                {
                    SettingsData.BagRuleData = new DataTable();
                }

                // Removes only this site's previous rules, so the grid's rows replace them
                // completely. For example, with two stored "Out" rows and one "In" row, only the
                // "In" row is left before the new rows are added.
                if (SettingsData.BagRuleData.Rows.Count > 0)
                {
                    DataRow[] Rows = SettingsData.BagRuleData.Select(string.Format("BagType='{0}'", site), "");
                    foreach (DataRow dr in Rows)
                    {
                        SettingsData.BagRuleData.Rows.Remove(dr);
                    }
                }

                // Each grid row is rebuilt as a fresh row rather than copied. IsSelected is reset
                // to false, and BagRule and Description are recomputed from the two length cells.
                for (int i = 0; i < this.Data.Rows.Count; i++)
                {
                    DataRow dr = this.Data.NewRow();
                    dr["IsSelected"] = false;
                    dr["Name"] = this.Data.Rows[i]["Name"].ToString();
                    dr["AlphabetLength"] = this.Data.Rows[i]["AlphabetLength"].ToString();
                    dr["DigitLength"] = this.Data.Rows[i]["DigitLength"].ToString();
                    dr["BagType"] = site;

                    string s = "";
                    string ss = "";
                    if (dr["AlphabetLength"].ToString().Length > 0)
                    {
                        // The length text goes into the regex verbatim as a quantifier: "3" gives
                        // "[A-Z]{3}" (exactly three letters) and "2,4" gives "[A-Z]{2,4}". The
                        // cell starts as DBNull, whose text is empty, so += yields just the
                        // fragment.
                        dr["BagRule"] += @"[A-Z]{" + dr["AlphabetLength"].ToString() + "}";
                        string str = null;
                        if (dr["AlphabetLength"].ToString().IndexOf(",") >= 0)
                        {
                            // The comma becomes the localized "to" word only in the readable text;
                            // the regex keeps the comma.
                            str = dr["AlphabetLength"].ToString().Replace(",", Core.Proxy.Language.Get("Lang.Title.To"));
                        }
                        else
                        {
                            str = dr["AlphabetLength"].ToString();
                        }
                        dr["Description"] += string.Format(Core.Proxy.Language.Get("Lang.Alert.Letterlength"), dr["AlphabetLength"].ToString(), str.ToString()) + "\r\n";
                        s += string.Format(Core.Proxy.Language.Get("Lang.Alert.Letter"), str);
                    }

                    if (dr["DigitLength"].ToString().Length > 0)
                    {
                        // The digit part is appended after the letter part, so letters must come
                        // before digits. AlphabetLength "2" with DigitLength "6,8" ends up as
                        // "^[A-Z]{2}\d{6,8}$".
                        dr["BagRule"] += @"\d{" + dr["DigitLength"].ToString() + "}";
                        string stsr = null;
                        if (dr["DigitLength"].ToString().IndexOf(",") >= 0)
                        {
                            stsr = dr["DigitLength"].ToString().Replace(",", Core.Proxy.Language.Get("Lang.Title.To"));
                        }
                        else
                        {
                            stsr = dr["DigitLength"].ToString();
                        }
                        dr["Description"] += string.Format(Core.Proxy.Language.Get("Lang.Alert.DigitalLength"), dr["DigitLength"].ToString(), stsr.ToString()) + "\r\n";
                        ss += string.Format(Core.Proxy.Language.Get("Lang.Alert.Digital"), stsr);
                    }
                    // Anchoring makes the rule match the whole bag number. When both lengths are
                    // empty, the rule becomes "^$".
                    dr["BagRule"] = @"^" + dr["BagRule"] + "$";
                    // s and ss stay empty when their length cell is empty, so the summary format
                    // receives empty arguments for the missing parts.
                    dr["Description"] += string.Format(Core.Proxy.Language.Get("Lang.Alert.Space"), dr["Name"].ToString(), s, ss);
                    // An empty stored table, whether new or emptied by the removal above, is
                    // replaced by a column-only copy of Data. Its layout then matches the
                    // positional ItemArray add below and the copy made in Load.
                    if (SettingsData.BagRuleData.Rows.Count == 0)
                    {
                        SettingsData.BagRuleData = this.Data.Clone();
                    }
                    SettingsData.BagRuleData.Rows.Add(dr.ItemArray);
                }

                //禁用读出语音的控件状态改变不存储
                if (VisiIn != "Collapsed")
                {
                    SettingsData.IsReadOutVoice = IsChecked;
                }
                // Saving happens only after every row is added. If building a row throws, the
                // save, the toast and the dialog result are all skipped, and the error is shown
                // instead.
                Core.Proxy.SerializeUtils.Save<OrderInputPreSettingModel>();
                Utils.Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));
                // Setting DialogResult closes a window that was opened with ShowDialog. WPF throws
                // for a window not shown that way, and the catch below reports it.
                win.DialogResult = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Closes without saving, so edits in Data are not written to the settings.
        /// </summary>
        public void CloseWindown(System.Windows.Window win)
        {
            win.Close();
        }
    }
}
