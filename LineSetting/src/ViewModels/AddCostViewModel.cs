/*
 * View model for a dialog that adds or edits a cost configuration. A configuration is either a set
 * of supplier costs ticked in a checkbox list (Type 1) or a formula typed into an editor (Type 2).
 * Load builds the supplier list into a table that is held in both PriceData and SavePriceData.
 * QueryPrice filters that list by name and keeps the ticks in the full table. RadioChecked and
 * InitData switch the type, the label and which of the two panels is visible. Save posts JSON to
 * the add or update endpoint according to OperType, which is "Add" by default and must be "Mod",
 * with CostId set, before Load runs for an edit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using Core;
using Core.Proxy;
using LineSetting.Data;
using LineSetting.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;

namespace LineSetting.ViewModels
{
    public class AddCostViewModel : NotificationObject
    {
        /// <summary>
        /// Starts true so that the price-list option is selected by default, in step with _type = 1
        /// and the visible price panel.
        /// </summary>
        private bool _isChecked = true;
        private bool _checked;
        private string _operType;
        private DataRowView _row;
        private ICSharpCode.AvalonEdit.Document.TextDocument _costFormula = new ICSharpCode.AvalonEdit.Document.TextDocument();
        private string _costName;
        private int? _serveTypeId;
        private int? _costeId;
        /// <summary>
        /// _priceData is the table the view shows and may be a filtered copy; _savePriceData keeps
        /// the full supplier list. After Load both refer to the same table.
        /// </summary>
        private DataTable _priceData;
        private DataTable _savePriceData;
        private int _type = 1;
        private Visibility _isVisi;
        private string _text = Language.Get("Lang.CostTable");
        private Visibility _isCostPriceVisibility = Visibility.Visible;
        private Visibility _isCostFormulaVisibility = Visibility.Collapsed;
        public DelegateCommand<string> QueryPriceCommand { get; set; }
        public DelegateCommand LoadCommand { get; set; }
        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand<Window> SaveCommand { get; set; }
        public DelegateCommand<Window> CancleCommand { get; set; }
        public DelegateCommand<string> RadioCheckedCommand { get; set; }

        /// <summary>
        /// OperType defaults to "Add". To edit, set OperType to "Mod" and CostId before LoadCommand
        /// runs, because Load reads both.
        /// </summary>
        public AddCostViewModel()
        {
            QueryPriceCommand = new DelegateCommand<string>(QueryPrice);
            LoadCommand = new DelegateCommand(Load);
            CancleCommand = new DelegateCommand<Window>(Cancle);
            RadioCheckedCommand = new DelegateCommand<string>(RadioChecked);
            SaveCommand = new DelegateCommand<Window>(Save);
            OperType = "Add";

        }
        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                RaisePropertyChanged("Checked");
            }
        }
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
        public string OperType
        {
            get { return _operType; }
            set
            {
                _operType = value;
                RaisePropertyChanged("OperType");
            }
        }
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        public ICSharpCode.AvalonEdit.Document.TextDocument CostFormula
        {
            get { return _costFormula; }
            set
            {
                _costFormula = value;
                RaisePropertyChanged("CostFormula");
            }
        }

        public string CostName
        {
            get { return _costName; }
            set
            {
                _costName = value;
                RaisePropertyChanged("CostName");
            }
        }

        /// <summary>
        /// Read only in Save, where it goes into every request body.
        /// </summary>
        public int? ServeTypeId
        {
            get { return _serveTypeId; }
            set
            {
                _serveTypeId = value;
                RaisePropertyChanged("Id");
            }
        }
        /// <summary>
        /// Selects the row InitData reads and is sent as id when updating.
        /// </summary>
        public int? CostId
        {
            get { return _costeId; }
            set
            {
                _costeId = value;
                RaisePropertyChanged("CosteId");
            }
        }
        public DataTable PriceData
        {
            get { return _priceData; }
            set
            {
                _priceData = value;
                RaisePropertyChanged("PriceData");
            }
        }
        public DataTable SavePriceData
        {
            get { return _savePriceData; }
            set
            {
                _savePriceData = value;
                RaisePropertyChanged("SavePriceData");
            }
        }
        /// <summary>
        /// 类型（1 价格 2 自定义表达式）
        /// </summary>
        public Int32 Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }

        public Visibility IsVisi
        {
            get { return _isVisi; }
            set
            {
                _isVisi = value;
                RaisePropertyChanged("IsVisi");
            }
        }
        /// <summary>
        /// Holds the localized label of the current mode; RadioChecked compares its argument
        /// against the same localized strings.
        /// </summary>
        public String Text
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }
        public Visibility IsCostPriceVisibility
        {
            get { return _isCostPriceVisibility; }
            set
            {
                _isCostPriceVisibility = value;
                RaisePropertyChanged("IsCostPriceVisibility");
            }
        }
        public Visibility IsCostFormulaVisibility
        {
            get { return _isCostFormulaVisibility; }
            set
            {
                _isCostFormulaVisibility = value;
                RaisePropertyChanged("IsCostFormulaVisibility");
            }
        }

        /// <summary>
        /// First, when a filtered copy is showing, each row's IsSelected is copied back to the row
        /// with the same Id in the full table, so ticks survive a new search. Then empty text
        /// restores the full table; otherwise rows whose Name contains the text (case-sensitive)
        /// are copied into a new table. Example: the full list holds Freight and Fuel, and
        /// searching "Fu" shows Fuel alone. If Fuel is ticked and the search is cleared, the tick
        /// is written back before PriceData is pointed at SavePriceData.
        /// </summary>
        public void QueryPrice(string text)
        {
            // The reference check skips the sync when PriceData is the full table itself, since
            // the ticks are already stored there.
            if (PriceData != null && SavePriceData != null && PriceData != SavePriceData)
            {
                foreach (DataRow filtered in PriceData.Rows)
                {
                    // Both Id columns are typed int, so Equals on the boxed values matches rows
                    // with the same number.
                    foreach (DataRow full in SavePriceData.AsEnumerable().Where(r => r["Id"].Equals(filtered["Id"])))
                    {
                        full["IsSelected"] = filtered["IsSelected"];
                    }
                }
            }
            if (string.IsNullOrEmpty(text))
            {
                PriceData = SavePriceData;
            }
            else
            {
                // Clone copies only the column schema, so the filtered table starts empty and
                // receives just the matching rows; the full list in SavePriceData keeps every row
                // for the next search.
                PriceData = SavePriceData.Clone();
                var rows = SavePriceData.AsEnumerable().Where(i => i["Name"].ToString().Contains(text)).ToList();
                foreach (var row in rows)
                {
                    PriceData.ImportRow(row);
                }
            }


        }
        /// <summary>
        /// Builds a three-column table with every supplier cost unticked. In "Mod" mode it also
        /// calls InitData to fill the name, type and formula from the database.
        /// </summary>
        public void Load()
        {

            DataTable dt = new DataTable();
            dt.Columns.Add("IsSelected", typeof(bool));
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Name", typeof(string));
            List<Models.Price> prices = new DynamicDataProvider().SupplierCost;
            if (OperType == "Mod")
            {
                prices = prices.Where(i => i.Id.Equals(CostId)).ToList();
                InitData();
            }
            foreach (var price in new DynamicDataProvider().SupplierCost)
            {

                DataRow dr = dt.NewRow();
                // The string is converted to the int type of the Id column when it is stored.
                dr["Id"] = price.Id.ToString();
                dr["Name"] = price.Name.ToString();
                dr["IsSelected"] = false;
                dt.Rows.Add(dr);
            }
            // Both properties share one table, so QueryPrice skips its sync step until a search
            // creates a copy.
            PriceData = dt;
            SavePriceData = dt;

        }

        /// <summary>
        /// Reads the t_cost_config row for CostId and copies NAME, TYPE and COST_FORMULA into the
        /// properties. For TYPE 1 or 2 it sets the radio flags, panel visibility and label in the
        /// same way RadioChecked does; any other TYPE leaves them unchanged. If several rows come
        /// back, the last one wins. With no CostId nothing changes.
        /// </summary>
        public void InitData()
        {
            if (CostId.HasValue)
            {
                string caseSql = string.Format("select * from t_cost_config where id='{0}'", CostId);
                var dataTable = DataRequest.Query(caseSql);

                foreach (DataRow row in dataTable.Rows)
                {
                    CostName = row["NAME"].ToString();
                    Type = Converter.Convert<int>(row["TYPE"].ToString());
                    if (Type.Equals(1))
                    {
                        IsChecked = true;
                        Checked = false;
                        IsCostPriceVisibility = Visibility.Visible;
                        IsCostFormulaVisibility = Visibility.Collapsed;
                        Text = Language.Get("Lang.CostTable");
                    }
                    if (Type.Equals(2))
                    {
                        IsChecked = false;
                        Checked = true;
                        IsCostPriceVisibility = Visibility.Collapsed;
                        IsCostFormulaVisibility = Visibility.Visible;
                        Text = Language.Get("Lang.Express");
                    }
                    // Sets the text of the existing document instead of replacing it, so an editor
                    // bound to CostFormula keeps the same instance.
                    CostFormula.Text = row["COST_FORMULA"].ToString();
                }
                
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Closes the window without posting anything.
        /// </summary>
        public void Cancle(Window win)
        {
            win.Close();
        }

        /// <summary>
        /// Add mode posts one or more addConfig requests. Mod mode posts one updateConfig request,
        /// and only for formula-type configurations.
        /// </summary>
        public void Save(Window win)
        {
            if (OperType.Equals("Add"))
            {
                if (Type.Equals(1))
                {
                    String errMsg = null;
                    // Comparing with "True" works because bool.ToString returns "True", and an
                    // empty cell (DBNull) gives "", so it counts as unticked. costIds is a
                    // deferred query that is run again by Count and by the foreach.
                    var costIds = PriceData?.AsEnumerable().Where(i => i["IsSelected"].ToString() == "True")
                          .Select(i => i["Id"].ToString());
                    // With no ticked rows, nothing is posted and no message is shown.
                    if (costIds != null && costIds.Count() > 0)
                    {
                        if (string.IsNullOrEmpty(CostName))
                        {
                            MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                            return;
                        }
                        // One request is sent per ticked cost, each with the same name. Example:
                        // ticking Ids 3 and 7 sends two requests, with supplierCostId "3" and then
                        // "7".
                        foreach (string costId in costIds)
                        {
                            var config = new
                            {
                                serveTypeId = ServeTypeId,
                                name = CostName,
                                type = Type,
                                supplierCostId = costId
                            };
                            var json = JsonConvert.SerializeObject(config);
                            Result<int?> result = DataRequest.Post<int?>("/fm/cost/addConfig", json, 300000, true);
                            if (result.Status == "success")
                            { }
                            else
                            {
                                // errMsg starts null, so the first failure yields just its
                                // message. Later failures are appended with no separator. If
                                // errMsg is still null, every post succeeded.
                                errMsg += result.Message.ToString();
                            }

                        }
                        // The window closes only when every request succeeded; otherwise it stays
                        // open with the combined messages shown.
                        if (errMsg == null)
                        {
                            MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                            win.Close();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.SaveFailed") + errMsg);
                        }
                    }
                }
                else if (Type.Equals(2))
                {
                    // An empty formula returns without any message. On success in this branch the
                    // window stays open.
                    if (!string.IsNullOrEmpty(CostFormula.Text))
                    {
                        var config = new
                        {
                            serveTypeId = ServeTypeId,
                            name = CostName,
                            type = Type,
                            costFormula = CostFormula.Text
                        };
                        if (string.IsNullOrEmpty(config.name))
                        {
                            MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                            return;
                        }

                        var json = JsonConvert.SerializeObject(config);
                        Result<int?> result = DataRequest.Post<int?>("/fm/cost/addConfig", json, 300000, true);
                        if (result.Status == "success")
                        {
                            MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                        }
                        else
                        {
                            MessageBox.Show(result.Message.ToString());
                        }
                    }
                }
                else
                {
                    // Reached for any Type other than 1 or 2.
                    MessageBox.Show(Language.Get("Lang.AddFailed"));
                    return;
                }

            }
            // This is a separate if, not an else. After an Add, OperType is still "Add", so this
            // block is skipped.
            if (OperType.Equals("Mod"))
            {
                var config = new
                {
                    serveTypeId = ServeTypeId,
                    name = CostName,
                    type = Type,
                    costFormula = CostFormula.Text,
                    id = CostId
                };
                // Price-list configurations are refused here with a message, so only formula
                // configurations reach updateConfig.
                if (config.type == 1)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.CannotUpdate", "Lang.Permission.R_Price"));
                    return;
                }

                var json = JsonConvert.SerializeObject(config);
                Result<int?> result = DataRequest.Post<int?>("/fm/cost/updateConfig", json, 300000, true);
                if (result.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    // The window closes only when the update succeeds; on failure it stays open so
                    // the user can retry.
                    win.Close();
                }
                else
                {
                    MessageBox.Show(result.Message.ToString());
                }
            }
            
        }

        /// <summary>
        /// The content is the radio button's label. It is compared against the same Language.Get
        /// keys used for Text, so the view's labels must come from those keys. Empty or unknown
        /// content changes nothing. IsChecked and Checked are not touched here.
        /// </summary>
        public void RadioChecked(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            if (content.Equals(Language.Get("Lang.CostTable")))
            {
                Type = 1;
                Text = Language.Get("Lang.CostTable");
                IsCostFormulaVisibility = Visibility.Collapsed;
                IsCostPriceVisibility = Visibility.Visible;
            }

            if (content.Equals(Language.Get("Lang.Express")))
            {
                Type = 2;
                Text = Language.Get("Lang.Express");
                IsCostFormulaVisibility = Visibility.Visible;
                IsCostPriceVisibility = Visibility.Collapsed;
            }

        }
    }
}
