/*
 * Lets the user take one stored box of an order and copy measurements onto a run of new box
 * numbers, then save them all in one request. Query loads the source row by BoxId into DataTable
 * and suggests a start number from the digits at the end of BoxNum. GeneratePackNoList then clears
 * that table and writes one row per number from BeginBoxNum to EndBoxNum, while AddSKULine and
 * DeleteSKULine adjust rows one at a time. Generated and added rows take their weight and
 * dimensions from Map, not from the loaded row. SaveBoxsWeight checks the rows, posts them as JSON
 * and closes the window on success; Query must load DataTable before rows are generated, added or
 * deleted, since those steps build rows from its columns.
 */
using BRIVABEX.Models.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models.Settings;
using Primary.Utils;
using Core.Proxy;

namespace Primary.ViewModels.Operate
{
    public class CopyBoxWeightWindowViewModel : NotificationObject
    {
        #region  Command
        /// <summary>
        /// Bound from the window; each command runs the method wired to it in the constructor, and
        /// the two that take a Window use it to close the dialog.
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand GeneratePackNoListCommand { get; private set; }
        public DelegateCommand AddBoxsLineCommand { get; private set; }
        public DelegateCommand DeleteBoxsLineCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }

        #endregion

        #region 字段
        /// <summary>
        /// Voice settings read in the constructor; TipAndSpeech speaks with them and SaveBoxsWeight
        /// takes its success and failure phrases from them.
        /// </summary>
        private SpeechSettingModel _speechSettingModel;
        public SpeechSettingModel SpeechSettingModel
        {
            get => _speechSettingModel;
            set
            {
                _speechSettingModel = value;
                RaisePropertyChanged(() => SpeechSettingModel);
            }
        }
        /// <summary>
        /// Order the boxes belong to; Query does nothing while it is null, and each saved row is
        /// sent with this value as orderId rather than the row's own ORDER_ID column.
        /// </summary>
        private long? _orderId;
        public long? OrderId
        {
            get => _orderId;
            set
            {
                _orderId = value;
                RaisePropertyChanged(() => OrderId);
            }
        }
        /// <summary>
        /// Database ID of the source box; Query filters on it and puts 0 in its place when it is
        /// null.
        /// </summary>
        private long? _boxId;
        public long? BoxId
        {
            get => _boxId;
            set
            {
                _boxId = value;
                RaisePropertyChanged(() => BoxId);
            }
        }

        /// <summary>
        /// Rows shown and saved by the window. Query replaces the whole table, which raises a
        /// change notification, while the other methods edit its Rows in place; NewRow relies on
        /// the columns the query created.
        /// </summary>
        private DataTable _dataTable;
        public DataTable DataTable
        {
            get => _dataTable;
            set
            {
                _dataTable = value;
                RaisePropertyChanged(() => DataTable);
            }
        }

        private DataRowView _row;
        public DataRowView Row
        {
            get => _row;
            set
            {
                _row = value;
                RaisePropertyChanged(() => Row);
            }
        }

        /// <summary>
        /// Inclusive first and last numbers of the range GeneratePackNoList builds; both must be
        /// set and non-negative, with BeginBoxNum not above EndBoxNum, or generation does nothing.
        /// </summary>
        private int? _beginBoxNum;
        public int? BeginBoxNum
        {
            get => _beginBoxNum;
            set
            {
                _beginBoxNum = value;
                RaisePropertyChanged(() => BeginBoxNum);
            }
        }

        private int? _endBoxNum;
        public int? EndBoxNum
        {
            get => _endBoxNum;
            set
            {
                _endBoxNum = value;
                RaisePropertyChanged(() => EndBoxNum);
            }
        }


        /// <summary>
        /// Source box number; its text before the trailing digits becomes the prefix of generated
        /// numbers, and its digit count sets their zero padding.
        /// </summary>
        private string _boxNum;
        public string BoxNum
        {
            get => _boxNum;
            set
            {
                _boxNum = value;
                RaisePropertyChanged(() => BoxNum);
            }
        }
        private decimal? _length;
        public decimal? Length
        {
            get => _length;
            set
            {
                _length = value;
                RaisePropertyChanged(() => Length);
            }
        }
        private decimal? _width;
        public decimal? Width
        {
            get => _width;
            set
            {
                _width = value;
                RaisePropertyChanged(() => Width);
            }
        }
        private decimal? _height;
        public decimal? Height
        {
            get => _height;
            set
            {
                _height = value;
                RaisePropertyChanged(() => Height);
            }
        }

        private decimal? _weight;
        public decimal? Weight
        {
            get => _weight;
            set
            {
                _weight = value;
                RaisePropertyChanged(() => Weight);
            }
        }

        /// <summary>
        /// Supplies the packingNo, actualWeight, actualLength, actualWidth and actualHeight entries
        /// read by GeneratePackNoList and AddSKULine; the indexer throws KeyNotFoundException if
        /// any of those keys is absent.
        /// </summary>
        private Dictionary<string, object> _map;
        public Dictionary<string, object> Map
        {
            get => _map;
            set
            {
                _map = value;
                RaisePropertyChanged(() => Map);
            }
        }
        #endregion

        #region 初始化
        /// <summary>
        /// 初始化
        /// </summary>


        public CopyBoxWeightWindowViewModel()
        {
            // Voice settings are loaded before any command is created, so speech feedback can use
            // them from the first command on.
            SpeechSettingModel = SerializeUtils.Get<SpeechSettingModel>();
            QueryCommand = new DelegateCommand(Query);
            GeneratePackNoListCommand = new DelegateCommand(GeneratePackNoList);
            // The add and delete box-line commands are wired to AddSKULine and DeleteSKULine.
            AddBoxsLineCommand = new DelegateCommand(AddSKULine);
            DeleteBoxsLineCommand = new DelegateCommand(DeleteSKULine);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            SaveCommand = new DelegateCommand<Window>(SaveBoxsWeight);
        }


        #endregion

        /// <summary>
        /// Speaks speakMessage asynchronously with the configured voice settings; nothing is shown
        /// on screen.
        /// </summary>
        private void TipAndSpeech(string boxNumOrSku, string speakMessage)
        {
            Speech.SpeakAsync(SpeechSettingModel, speakMessage);
        }

        /// <summary>
        /// Returns the run of digit characters at the end of str, scanning back from the last
        /// character and stopping at the first non-digit, so "CT0042" gives "0042", "0042" gives
        /// "0042", and "CT" or an empty string gives "". Char.IsNumber also accepts Unicode numeric
        /// characters other than 0 to 9.
        /// </summary>
        public static string IsNumber(string str)
        {
            int max = str.Length;
            string strTemp = "";
            for (int i = max - 1; i >= 0; i--)
            {
                if (!Char.IsNumber(str, i)) //非数字
                {
                    return strTemp;
                }
                else
                {
                    strTemp = str[i].ToString() + strTemp;
                }
            }
            return strTemp;
        }

        /// <summary>
        /// 根据输入的开始箱号，截止箱号，生成箱号集合
        /// </summary>
        public void GeneratePackNoList()
        {
            try
            {
                // Incomplete or invalid ranges are ignored silently and leave the table as it was.
                if (BeginBoxNum == null || EndBoxNum == null || BeginBoxNum < 0 || EndBoxNum < 0)
                {
                    return;
                }
                if (BeginBoxNum > EndBoxNum)
                {
                    return;
                }

                if (BoxNum == null)
                {
                    return;
                }
                // s2 is the prefix: BoxNum with its trailing digits taken out, so "CT0042" gives
                // "CT".
                string s2 = BoxNum.Replace(IsNumber(BoxNum), "");
                int length = 0;
                // length is the width to pad to: for "CT0042" it is "0042".Length = 4. When BoxNum
                // is all digits the prefix is empty and length stays 0, so numbers are written
                // without padding.
                if (!string.IsNullOrWhiteSpace(s2))
                {
                    length = BoxNum.Replace(s2, "").Length;
                }
                // Existing rows, including the one loaded by Query, are discarded before the range
                // is written.
                DataTable.Rows.Clear();
                for (int i = BeginBoxNum.Value; i <= EndBoxNum.Value; i++)
                {
                    DataRow newRow = DataTable.NewRow();
                    // ID stays null, so the save sends these rows with no id.
                    newRow["ID"] = null;
                    newRow["ORDER_ID"] = OrderId;
                    string str = Converter.Convert<string>(Map["packingNo"] == null ? "" : Map["packingNo"]);
                    // With prefix "CT", length 4 and range 43 to 45 this gives CT0043, CT0044 and
                    // CT0045; PadLeft never shortens, so 12345 stays 12345.
                    if (length > 0)
                    {
                        newRow["PACKING_NO"] = s2 + i.ToString().PadLeft(length, '0');
                    }
                    else
                    {
                        newRow["PACKING_NO"] = s2 + "" + i;
                    }
                    // Measurements come from Map for every row, not from the loaded source row.
                    newRow["ACTUAL_WEIGHT"] = Converter.Convert<decimal?>(Map["actualWeight"] == null ? null : Map["actualWeight"]);
                    newRow["ACTUAL_LENGTH"] = Converter.Convert<decimal?>(Map["actualLength"] == null ? null : Map["actualLength"]);
                    newRow["ACTUAL_WIDTH"] = Converter.Convert<decimal?>(Map["actualWidth"] == null ? null : Map["actualWidth"]);
                    newRow["ACTUAL_HEIGHT"] = Converter.Convert<decimal?>(Map["actualHeight"] == null ? null : Map["actualHeight"]);
                    DataTable.Rows.Add(newRow);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void SaveBoxsWeight(Window win)
        {
            try
            {
                // An empty or missing table is refused with a spoken message and nothing is
                // posted.
                if (DataTable == null || DataTable.Rows.Count == 0)
                {
                    TipAndSpeech("", Language.Get("Lang.Msg.WeightOrderMsg3"));
                    return;
                }
                List<object> objectList = new List<object>();
                foreach (DataRow row3 in DataTable.Rows)
                {
                    decimal? actualWeight = Converter.Convert<decimal?>(row3["ACTUAL_WEIGHT"]);
                    decimal? actualLength = Converter.Convert<decimal?>(row3["ACTUAL_LENGTH"]);
                    decimal? actualWidth = Converter.Convert<decimal?>(row3["ACTUAL_WIDTH"]);
                    decimal? actualHeight = Converter.Convert<decimal?>(row3["ACTUAL_HEIGHT"]);
                    // Null measurements are allowed. A negative one stops the whole save at the
                    // first such row, with a message for that field, so no part of the list is
                    // sent.
                    if (actualWeight != null && (actualWeight < 0))
                    {
                        TipAndSpeech("", Language.Get("Lang.Msg.WeightOrderMsg4"));
                        return;
                    }
                    if (actualLength != null && (actualLength < 0))
                    {
                        TipAndSpeech("", Language.Get("Lang.Msg.WeightOrderMsg5"));
                        return;
                    }
                    if (actualWidth != null && (actualWidth < 0))
                    {
                        TipAndSpeech("", Language.Get("Lang.Msg.WeightOrderMsg6"));
                        return;
                    }
                    if (actualHeight != null && (actualHeight < 0))
                    {
                        TipAndSpeech("", Language.Get("Lang.Msg.WeightOrderMsg7"));
                        return;
                    }
                    // Anonymous object whose property names become the JSON field names in the
                    // request body; orderId is the view model's OrderId for each row.
                    var v = new
                    {
                        id = Converter.Convert<long?>(row3["ID"]),
                        orderId = Converter.Convert<long?>(OrderId),
                        packingNo = Converter.Convert<string>(row3["PACKING_NO"]),
                        actualWeight = actualWeight,
                        actualLength = actualLength,
                        actualWidth = actualWidth,
                        actualHeight = actualHeight
                    };
                    objectList.Add(v);
                }
                string text2 = JsonConvert.SerializeObject(objectList);
                // The whole list goes in one request, and the window closes only when the returned
                // Status is "success".
                Result<int?> result2 = DataRequest.Post<int?>("/order/batchUpdateBox", text2, 300000, true);
                if (result2.Status == "success")
                {
                    TipAndSpeech("", SpeechSettingModel.CheckWeight.SaveSuccess);
                    win.Close();
                }
                else
                {
                    TipAndSpeech("", SpeechSettingModel.CheckWeight.SaveFail);
                    // On failure result2.Message is appended to the localized save-failed text.
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + result2.Message);
                }
            }
            catch (Exception)
            {
                // Any exception during validation, serialization or the request is reported only
                // by speech, and the window stays open.
                TipAndSpeech("", Language.Get("Lang.Error"));
            }
        }

        /// <summary>
        /// Appends one row with an empty box number and the measurements from Map, so the user
        /// types the number into the grid. It needs DataTable loaded by Query and the measurement
        /// keys present in Map.
        /// </summary>
        public void AddSKULine()
        {
            DataRow row = DataTable.NewRow();
            row["ID"] = null;
            row["ORDER_ID"] = OrderId;
            string str = Converter.Convert<string>(Map["packingNo"] == null ? "" : Map["packingNo"]);
            row["PACKING_NO"] = "";
            row["ACTUAL_WEIGHT"] = Converter.Convert<decimal?>(Map["actualWeight"] == null ? null : Map["actualWeight"]);
            row["ACTUAL_LENGTH"] = Converter.Convert<decimal?>(Map["actualLength"] == null ? null : Map["actualLength"]);
            row["ACTUAL_WIDTH"] = Converter.Convert<decimal?>(Map["actualWidth"] == null ? null : Map["actualWidth"]);
            row["ACTUAL_HEIGHT"] = Converter.Convert<decimal?>(Map["actualHeight"] == null ? null : Map["actualHeight"]);
            DataTable.Rows.Add(row);
        }

        /// <summary>
        /// Removes the rows whose IsSelected value equals "True". Rows are gathered first and
        /// removed afterwards because removing from Rows inside the foreach would break the
        /// enumeration.
        /// </summary>
        public void DeleteSKULine()
        {
            List<DataRow> deleteRows = new List<DataRow>();
            foreach (DataRow row in DataTable.Rows)
            {
                if (row["IsSelected"].Equals("True"))
                {
                    deleteRows.Add(row);
                }
            }
            foreach (DataRow deleteRow in deleteRows)
            {
                DataTable.Rows.Remove(deleteRow);
            }
        }

        public void Query()
        {
            // Without an order ID or a source box number nothing is loaded and the table is left
            // as it was.
            if (OrderId == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(BoxNum))
            {
                return;
            }
            // The suggested start is the box after the source box, so "CT0042" gives 43.
            // When BoxNum has no trailing digits, or the digits exceed int range, no start is
            // suggested and BeginBoxNum keeps its value.
            if (int.TryParse(IsNumber(BoxNum), out int boxNo))
            {
                BeginBoxNum = boxNo + 1;
            }
            try
            {
                // Loads the packing-list row whose ID is BoxId; NVL fills a missing STATUS with 1
                // and missing IS_CHARGED, IS_MAGNETIC and IS_DANGEROUS flags with 0.
                string sql = $@"
                         SELECT   PL.ID,
                                                       PL.ORDER_ID,
                                                       PL.PACKING_NO,
                                                       PL.WEIGHT,
                                                       PL.LENGTH,
                                                       PL.WIDTH,
                                                       PL.HEIGHT,
                                                       NVL(PL.STATUS, 1) AS STATUS,
                                                       PL.ACTUAL_WEIGHT,
                                                       PL.ACTUAL_LENGTH,
                                                       PL.ACTUAL_WIDTH,
                                                       PL.ACTUAL_HEIGHT,
                                                        PL.RESERVATION_NUM,
                                                        PL.AMAZON_FBA_NUM,
                                                        NVL(PL.IS_CHARGED, 0) AS IS_CHARGED,
                                                        NVL(PL.IS_MAGNETIC, 0) AS IS_MAGNETIC,
                                                        NVL(PL.IS_DANGEROUS, 0) AS IS_DANGEROUS
                                                  FROM T_PACKING_LIST PL
                                                 WHERE 1 = 1  AND  pl.id = '{(BoxId == null ? 0 : BoxId)}'
                        ";
                // The loaded table replaces DataTable as a whole, so the bound grid is rebuilt.
                DataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (Exception exp)
            {
                // On a query error the message is shown and DataTable keeps its previous value,
                // since the assignment never ran.
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Closes the given window without saving.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
