/*
 * Records storage-block assignments for inbound barcodes, either by scan or by button. On the scan
 * path, NOInput treats the first entry as a storage block, checks it with StorageBlockQuery, then
 * treats the next entry as an inbound barcode and posts both to /inboundAccept/ext/add. After a
 * successful post, the new record is looked up by barcode and appended to Data, and
 * StorageBlockName is cleared so the next scan starts a new pair. Add does the same post from the
 * two typed fields and reports through message boxes instead of Hint.
 */
using System.Data;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using System.Windows;

namespace Primary.ViewModels.OM
{
    public class InboundAcceptExtAddViewModel : NotificationObject
    {
        public DelegateCommand NOInputCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        /// <summary>
        /// Accept records joined to their inbound for inner number, barcode and batch number;
        /// callers append their own WHERE clause.
        /// </summary>
        public string BaseSql { get; set; }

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

        private string _no;
        public string NO
        {
            get
            {
                return _no;
            }

            set
            {
                _no = value;
                RaisePropertyChanged("NO");
            }
        }

        private string _storageBlockName;
        public string StorageBlockName
        {
            get
            {
                return _storageBlockName;
            }

            set
            {
                _storageBlockName = value;
                RaisePropertyChanged("StorageBlockName");
            }
        }

        /// <summary>
        /// Starts true so the input is focused when the view opens; Hint sets it back to true after
        /// every scan.
        /// </summary>
        private bool _isWaybillnumberFocus = true;
        public bool IsWaybillnumberFocus
        {
            get
            {
                return _isWaybillnumberFocus;
            }

            set
            {
                _isWaybillnumberFocus = value;
                RaisePropertyChanged("IsWaybillnumberFocus");
            }
        }

        private string _message;
        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                _message = value;
                RaisePropertyChanged("Message");
            }
        }

        private bool? _isSuccess;
        public bool? IsSuccess
        {
            get
            {
                return _isSuccess;
            }

            set
            {
                _isSuccess = value;
                RaisePropertyChanged("IsSuccess");
            }
        }



        public InboundAcceptExtAddViewModel()
        {
            this.NOInputCommand = new DelegateCommand(this.NOInput);
            this.AddCommand = new DelegateCommand(this.Add);
            this.BaseSql = @"select t.*, i.inner_number, i.barcode, i.batch_number
                                      from t_inbound_accept_ext t
                                      left join t_inbound i
                                        on t.inbound_id = i.id";
            // An always-false condition yields an empty table with the full column set, so NewRow
            // works before any record is added.
            this.Data = Core.Proxy.DataRequest.Query(this.BaseSql+" where 1 != 1", Utils.DataColumnUtils.IsSelectedDefaultFalse, true);
        }


        private void NOInput()
        {
            // An empty scan only prompts for whichever value is expected next: the storage block
            // while none is held, otherwise the barcode.
            if (string.IsNullOrEmpty(NO))
            {
                if (string.IsNullOrEmpty(StorageBlockName))
                {
                    Hint(Core.Proxy.Language.Get("Lang.Alert.PleaseScan", "Lang.StorageBlock"), false);
                }
                else
                {
                    Hint(Core.Proxy.Language.Get("Lang.Alert.PleaseScan", "Lang.InboundBarcode"), false);
                }
                return;
            }
            if (string.IsNullOrEmpty(StorageBlockName))
            {
                // isExit comes back holding prompt text when the block is not found and null when
                // it is. On failure StorageBlockName stays empty, so the next scan is again read
                // as a storage block.
                this.StorageBlockQuery(NO, out string isExit);
                if (!string.IsNullOrEmpty(isExit))
                {
                    Hint(isExit, false);
                    return;
                }
                StorageBlockName = NO;
                Hint(Core.Proxy.Language.Get("Lang.ScanSuccess"), true);
            }
            else
            {
                // A barcode scan pairs the held storage block with the scanned text; these
                // property names become the JSON keys.
                var parameter = new
                {
                    storageBlockName = StorageBlockName,
                    inboundBarcode = NO
                };

                try
                {
                    string parameter2 = JsonConvert.SerializeObject(parameter);
                    var result = Core.Proxy.DataRequest.Post<object>("/inboundAccept/ext/add", parameter2, 300000, true);
                    if (result.Status == "success")
                    {
                        // The record just created is found by barcode through a positional
                        // parameter. Only the first returned row is copied, taking INNER_NUMBER,
                        // STATUS, CREATE_USER and CREATE_DATE.
                        var a = Core.Proxy.DataRequest.Query($"{BaseSql} where i.barcode =?", new object[] { parameter.inboundBarcode }, Utils.DataColumnUtils.IsSelectedDefaultFalse, true);
                        if (a.Rows.Count > 0)
                        {
                            var row = this.Data.NewRow();
                            row["INNER_NUMBER"] = a.Rows[0]["INNER_NUMBER"];
                            row["STATUS"] = a.Rows[0]["STATUS"];
                            row["CREATE_USER"] = a.Rows[0]["CREATE_USER"];
                            row["CREATE_DATE"] = a.Rows[0]["CREATE_DATE"];
                            this.Data.Rows.Add(row);
                            // Rebuilding the table from its view gives Data a new reference, so
                            // the bound grid refreshes.
                            this.Data = this.Data.DefaultView.ToTable();
                        }

                        // Clearing only the storage block makes the next scan a storage block
                        // again. On a failed post the block is kept, so the barcode can simply be
                        // scanned again.
                        StorageBlockName = string.Empty;
                        Hint(Core.Proxy.Language.Get("Lang.AddSuccess"), true);
                    }
                    else
                    {
                        Hint(Core.Proxy.Language.Get("Lang.AddFailed") + ": " + result.Message, false);
                    }
                }
                catch (Exception ex)
                {
                    Hint(Core.Proxy.Language.Get("Lang.AddFailed") + ": " + ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Button path for the same post. Both fields must be filled, and the storage block is
        /// checked first; the storage block text is posted as typed.
        /// </summary>
        private void Add()
        {
            var parameter = new
            {
                storageBlockName = StorageBlockName,
                inboundBarcode = NO
            };

            if (string.IsNullOrEmpty(parameter.storageBlockName))
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Input", "Lang.StorageBlock"));
                return;
            }
            
            if (string.IsNullOrEmpty(parameter.inboundBarcode))
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Input", "Lang.InboundBarcode"));
                return;
            }

            try
            {
                string parameter2 = JsonConvert.SerializeObject(parameter);
                var result = Core.Proxy.DataRequest.Post<object>("/inboundAccept/ext/add", parameter2, 300000, true);
                if (result.Status == "success")
                {
                    // On success, copies INNER_NUMBER, BARCODE, BATCH_NUMBER, CREATE_USER and
                    // CREATE_DATE from the first row matching the barcode.
                    var a = Core.Proxy.DataRequest.Query($"{BaseSql} where i.barcode =?", new object[] { parameter.inboundBarcode }, Utils.DataColumnUtils.IsSelectedDefaultFalse, true);
                    if (a.Rows.Count>0)
                    {
                        var row = this.Data.NewRow();
                        row["INNER_NUMBER"] = a.Rows[0]["INNER_NUMBER"];
                        row["BARCODE"] = a.Rows[0]["BARCODE"];
                        row["BATCH_NUMBER"] = a.Rows[0]["BATCH_NUMBER"];
                        row["CREATE_USER"] = a.Rows[0]["CREATE_USER"];
                        row["CREATE_DATE"] = a.Rows[0]["CREATE_DATE"];
                        this.Data.Rows.Add(row);
                        this.Data = this.Data.DefaultView.ToTable();
                    }

                    // Both fields are cleared after success so the form is ready for a new pair;
                    // on failure they are kept for correction.
                    StorageBlockName=string.Empty;
                    NO = string.Empty;

                    MessageBox.Show(Core.Proxy.Language.Get("Lang.AddSuccess"));
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.AddFailed") + ": " + result.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.AddFailed") + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Checks that a block with this name exists, has status Usable and has picking type
        /// Storage. An empty or null result counts as not found and sets isExit to the localized
        /// scan prompt.
        /// </summary>
        private void StorageBlockQuery(string storageBlock, out string isExit)
        {
            var result = Core.Proxy.DataRequest.QueryOne<string>(@"
                            select t.name
                              from t_storage_block t
                             where t.status = 'Usable'
                               and t.picking_type = 'Storage'
                               and t.name=?", new object[] { storageBlock });

            if (string.IsNullOrEmpty(result))
                isExit = Core.Proxy.Language.Get("Lang.Alert.PleaseScan", "Lang.CorrectStorageSpace");
            else 
                isExit = null;
        }

        /// <summary>
        /// Feedback for the scan path: stores the text and outcome, clears NO for the next scan,
        /// refocuses the input, and speaks a generic success or failure word rather than the
        /// message itself.
        /// </summary>
        private void Hint(string message, bool isSuccess)
        {
            Message = message;
            IsSuccess = isSuccess;
            NO = null;
            IsWaybillnumberFocus = true;
            if (IsSuccess == true)
            {
                Utils.Speech.SpeakAsync(Core.Proxy.Language.Get("Lang.Success"));
            }
            else
            {
                Utils.Speech.SpeakAsync(Core.Proxy.Language.Get("Lang.Failed"));
            }
        }
    }
}
