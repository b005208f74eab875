/*
 * Backs a window for entering or editing an order check record keyed by waybill number, with a
 * question type, status, memo and attached images. When Id is set, the window is in edit mode:
 * Query reloads the record, LoadPicture downloads its images, and Save posts to the update
 * endpoint. Otherwise Query only fills the client, description and express model attributes for
 * the typed waybill number, and Save posts to the add endpoint. Images come from a file dialog,
 * from a camera window opened in the constructor, or from the file server. ImageStr holds the path
 * of the most recent image, which Save uploads and ImageDelete removes.
 */
using Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.WIN;

namespace Primary.ViewModels.OM
{
    public class SecurityCheckInputViewModel : NotificationObject
    {
        public DelegateCommand NOInputCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand ImageAddCommand { get; private set; }
        public DelegateCommand ImageDeleteCommand { get; private set; }
        public DelegateCommand CaptureCommand { get; private set; }
        public DelegateCommand UnloadedCommand { get; private set; }
        
        /// <summary>
        /// SQL template used by edit-mode Query; {0} receives extra where conditions that are
        /// appended after the join conditions.
        /// </summary>
        public string BaseSql;
        //视频监控窗口
        private VideoCaptureWindow _videoCaptureWindow;
        private string _wayBillNumber;
        public string WayBillNumber
        {
            get { return _wayBillNumber; }
            set
            {
                _wayBillNumber = value;
                this.RaisePropertyChanged("WayBillNumber");
            }
        }

        /// <summary>
        /// Set to true after a successful save, so a bound view can move focus back to the waybill
        /// field for the next entry.
        /// </summary>
        private bool _isWaybillnumberFocus;
        public bool IsWaybillnumberFocus
        {
            get { return _isWaybillnumberFocus; }
            set
            {
                _isWaybillnumberFocus = value;
                this.RaisePropertyChanged("IsWaybillnumberFocus");
            }
        }

        private string _memo;
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                this.RaisePropertyChanged("Memo");
            }
        }

        private string _imageId;
        public string ImageId
        {
            get { return _imageId; }
            set
            {
                _imageId = value;
                this.RaisePropertyChanged("ImageId");
            }
        }


        private string _questionType;
        public string QuestionType
        {
            get { return _questionType; }
            set
            {
                _questionType = value;
                this.RaisePropertyChanged("QuestionType");
            }
        }

        private int? _status;
        /// <summary>
        /// Setting Status also sets Check: 0 gives true, and any other value, including null, gives
        /// false. So a loaded status of 1 clears the checkbox.
        /// </summary>
        public int? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                if (_status == 0)
                {
                    Check = true;
                }
                else
                {
                    Check = false;
                }
                this.RaisePropertyChanged("Status");
            }
        }


        private bool _check;
        /// <summary>
        /// When true and the window is in add mode, Save posts an abnormal-order record before the
        /// main save.
        /// </summary>
        public bool Check
        {
            get { return _check; }
            set
            {
                _check = value;
                this.RaisePropertyChanged("Check");
            }
        }
        private string _imageStr;
        /// <summary>
        /// Local path of the most recently added, captured or downloaded image. Save reads and
        /// Base64-encodes this single file, and ImageDelete removes the Pictures entries that have
        /// this path.
        /// </summary>
        public string ImageStr
        {
            get { return _imageStr; }
            set
            {
                _imageStr = value;
                this.RaisePropertyChanged("ImageStr");
            }
        }

        private ObservableCollection<ImageParamter> _pictures = new ObservableCollection<ImageParamter>();
        public ObservableCollection<ImageParamter> Pictures
        {
            get { return _pictures; }
            set
            {
                _pictures = value;
                this.RaisePropertyChanged("Pictures");
            }
        }

        private Dictionary<string, object> _attributes;
        public Dictionary<string, object> Attributes
        {
            get { return _attributes; }
            set
            {
                _attributes = value;
                this.RaisePropertyChanged("Attributes");
            }
        }

        private string _isRead = "false";
        /// <summary>
        /// Held as the text "true" or "false" rather than a bool; edit-mode Query switches it to
        /// "true".
        /// </summary>
        public string IsRead
        {
            get { return _isRead; }
            set
            {
                _isRead = value;
                this.RaisePropertyChanged("IsRead");
            }
        }

        private Visibility _visible = Visibility.Visible;
        /// <summary>
        /// Collapsed only by edit-mode Query; Save posts the abnormal record only while this stays
        /// Visible.
        /// </summary>
        public Visibility Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                this.RaisePropertyChanged("Visible");
            }
        }

        private int? _id;
        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        public SecurityCheckInputViewModel()
        {

            NOInputCommand = new DelegateCommand(NOInput);
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);
            ImageAddCommand = new DelegateCommand(ImageAdd);
            ImageDeleteCommand = new DelegateCommand(ImageDelete);
            CaptureCommand = new DelegateCommand(Capture);
            UnloadedCommand = new DelegateCommand(Unloaded);

            // The camera window opens as soon as the view model is built. Its Closed handler
            // clears the field, so Capture does nothing after the user closes the window and
            // Unloaded does not try to close it again.
            if (_videoCaptureWindow == null)
            {
                _videoCaptureWindow = new VideoCaptureWindow();
                _videoCaptureWindow.Closed += (sender, e) =>
                {
                    _videoCaptureWindow = null;
                };
                _videoCaptureWindow.Show();
            }

            // Oracle's (+) marks outer joins, so a check row is returned even without a matching
            // pre-order, client or express model. Clients whose feature is 'test' in any letter
            // case are dropped from the client set, while clients with no feature stay.
            BaseSql = @"select oc.id,
                                       oc.type,
                                       oc.waybill_num,
                                       oc.status,
                                       oc.check_in_site,
                                       oc.create_user,
                                       oc.create_date,
                                       oc.modify_user,
                                       oc.modify_date,
                                       oc.memo,
                                       oc.image_id,
                                       c.id             client_id,
                                       c.name           client_name,
                                       o.des,
                                       e.name           express_model_name
                                  from t_order_check oc,
                                       t_order_pre o,
                                       (select *
                                          from t_client c
                                         where upper(c.feature) != upper('test')
                                            or c.feature is null) c,
                                       t_express_model e
                                 where oc.waybill_num = o.waybill_num(+)
                                   and o.express_model_code = e.code(+)
                                   and o.client_id = c.id(+)
                                  {0}";
        }

        public void NOInput()
        {
            // An empty waybill number stops here with a prompt instead of running a query.
            if (string.IsNullOrEmpty(WayBillNumber))
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.ScanWaybillNumber"));
                return;
            }

            Query();
        }


        public void Query()
        {
            try
            {
                // Edit mode finds the record by waybill number, not by Id. The result is read as a
                // single row keyed by upper-case column names.
                if (Id!=null)
                {
                    Visible = Visibility.Collapsed;
                    IsRead = "true";

                    // Single quotes are doubled so the value stays inside the SQL literal; for
                    // example, AB'1 becomes 'AB''1'.
                    string whereStr = $"and oc.waybill_num='{WayBillNumber?.Replace("'", "''")}'";
                    string sql = string.Format(BaseSql, whereStr, " and rownum <= 5000");
                    var rs = Core.Proxy.DataRequest.QueryDictionary(sql, true);
                    // The client entry joins id and name, so id 12 with name North gives
                    // [12]North. The keys are localized labels used for display.
                    var temp = new Dictionary<string, object>()
                    {
                        { Core.Proxy.Language.Get("Lang.Client"), "[" + rs["CLIENT_ID"]?.ToString() + "]" + rs["CLIENT_NAME"]?.ToString() },
                        { Core.Proxy.Language.Get("Lang.Des"), rs["DES"]},
                        { Core.Proxy.Language.Get("Lang.ExpressModel") , rs["EXPRESS_MODEL_NAME"]},
                    };
                    Attributes = temp;
                    QuestionType = Core.Proxy.Converter.Convert<string>(rs["TYPE"]);
                    Memo = Core.Proxy.Converter.Convert<string>(rs["MEMO"]);
                    // Assigning Status here also resets Check through its setter.
                    Status = Core.Proxy.Converter.Convert<int?>(rs["STATUS"]);
                    WayBillNumber = Core.Proxy.Converter.Convert<string>(rs["WAYBILL_NUM"]);
                    // Images are loaded after the text fields are set.
                    LoadPicture();
                }
                else
                {
                    // Add mode only looks up the pre-order for display; nothing about an existing
                    // check is loaded.
                    if (!string.IsNullOrEmpty(WayBillNumber))
                    {
                        string whereStr = $"and o.waybill_num='{WayBillNumber.Replace("'", "''")}'";
                        // Unlike BaseSql, the express model join has no (+), so a pre-order
                        // without a matching express model returns no row.
                        string sql = @"select o.des, c.id client_id, c.name client_name, e.name EXPRESS_MODEL_NAME
                                                  from t_order_pre o,
                                                       (select *
                                                          from t_client c
                                                         where upper(c.feature) != upper('test')
                                                            or c.feature is null) c,
                                                       t_express_model e
                                                 where o.express_model_code = e.code
                                                   and o.client_id = c.id(+)
                                                  {0}";
                        sql = string.Format(sql, whereStr, " and rownum <= 5000");
                        var rs = Core.Proxy.DataRequest.QueryDictionary(sql, true);
                        var temp = new Dictionary<string, object>()
                    {
                        { Core.Proxy.Language.Get("Lang.Client"), "[" + rs["CLIENT_ID"]?.ToString() + "]" + rs["CLIENT_NAME"]?.ToString() },
                        { Core.Proxy.Language.Get("Lang.Des"), rs["DES"]},
                        { Core.Proxy.Language.Get("Lang.ExpressModel") , rs["EXPRESS_MODEL_NAME"]},
                    };
                        Attributes = temp;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any query failure, such as a missing row or column, is shown in a message box
                // instead of propagating to the command.
                MessageBox.Show(ex.Message);
            }
        }


        public void Save(Window win)
        {
            string apiPath = "";
            string jsonStr = "";
            string strSuccess = "";
            string strFail = "";

            // Edit mode builds an update payload that carries Id; the add payload below is the
            // same without it. A null ImageStr sends a null image; otherwise the whole file at
            // that path is read here, before the try block below.
            if (Id!=null)
            {
                var info = new
                {
                    id = Id,
                    waybillNumber = WayBillNumber,
                    type = QuestionType,
                    status = Status,
                    memo = Memo,
                    imageStr = ImageStr == null ? null : Convert.ToBase64String(File.ReadAllBytes(ImageStr))
                };
                jsonStr = JsonConvert.SerializeObject(info);
                apiPath = "/orderCheck/update";
                strSuccess = Core.Proxy.Language.Get("Lang.UpdateSuccess");
                strFail = Core.Proxy.Language.Get("Lang.UpdateFailed");
            }
            else
            {
                var info2 = new
                {
                    waybillNumber = WayBillNumber,
                    type = QuestionType,
                    status = Status,
                    memo = Memo,
                    imageStr = ImageStr == null ? null : Convert.ToBase64String(File.ReadAllBytes(ImageStr))
                };
                jsonStr = JsonConvert.SerializeObject(info2);
                apiPath = "/orderCheck/add";  
                strSuccess = Core.Proxy.Language.Get("Lang.AddSuccess"); 
                strFail = Core.Proxy.Language.Get("Lang.AddFailed");
            }
            try
            {
                // A checked status in add mode posts an abnormal-order record first. jsonStr was
                // already serialized above, so ClearData on success does not change the payload
                // sent next. On failure the message is appended to strFail, which is shown only if
                // the main post also fails.
                if (Check && Visible == Visibility.Visible)
                {
                    var info1 = new
                    {
                        number = WayBillNumber,
                        type = QuestionType
                    };
                    string temp = JsonConvert.SerializeObject(info1);
                    var result = Core.Proxy.DataRequest.Post<string>("/orderAbnormal/add", temp, 300000, true);
                    if (result.Status =="success")
                    {
                        ClearData();
                    }
                    else
                    {
                        strFail += "Failed." + result.Message;
                    }
                }
                

                var json = Core.Proxy.DataRequest.Post<int?>(apiPath, jsonStr, 300000, true);
                // On success in edit mode, setting DialogResult closes the dialog. In add mode the
                // window stays open and focus returns to the waybill field.
                if (json.Status=="success")
                {
                    Toast.Show(strSuccess);
                    IsWaybillnumberFocus = true;
                    if (Id!=null)
                    {
                        win.DialogResult = true;
                    }
                }
                else
                {
                    MessageBox.Show(strFail + " " + json.Message);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Resets the form for the next waybill after an abnormal record is posted; Pictures is
        /// cleared in place rather than replaced.
        /// </summary>
        public void ClearData()
        {
            WayBillNumber = "";
            QuestionType = "";
            ImageStr = null;
            Pictures.Clear();
            Memo = "";
            // Status = 0 makes the setter turn Check on, so the Check = false line must come after
            // it to leave the box unchecked.
            Status = 0;
            Check = false;
            Attributes = null;
        }

        /// <summary>
        /// Setting DialogResult closes a window that was shown with ShowDialog.
        /// </summary>
        public void Close(Window win)
        {
            win.DialogResult = true;
        }

        /// <summary>
        /// A chosen file becomes the current image and is appended to Pictures; cancelling the
        /// dialog changes nothing.
        /// </summary>
        public void ImageAdd()
        {
            ObservableCollection<string> images = new ObservableCollection<string>();

            //筛选图片
            OpenFileDialog op = new OpenFileDialog();
            op.Filter = "图像文件|*.jpg;*.png;*.jpeg;*.bmp;*.gif|所有文件|*.*";

            if (op.ShowDialog() == true)
            {
                ImageStr = op.FileName;
                ImageParamter temp = new ImageParamter();
                temp.ImageUrl = ImageStr;
                Pictures.Add(temp);
            }
        }

        public void LoadPicture()
        {
            try
            {
                // Image ids are read synchronously. Downloads then run on a BackgroundWorker into
                // a separate collection, which replaces Pictures in RunWorkerCompleted, so the
                // bound list changes once after all downloads finish.
                if (Id!=null)
                {
                    ObservableCollection<ImageParamter> Pictures1 = new ObservableCollection<ImageParamter>();
                    //图片服务器默认地址
                    String FileServerURL = Core.Proxy.Language.Get("server.file.url");

                    String dir = AppDomain.CurrentDomain.BaseDirectory + "cache\\";

                    //多图片对象
                    string sql = $"select distinct t.image_id from t_order_check t where t.id = {Id}";
                    // DISTINCT returns each image id once, so an id repeated across rows is
                    // downloaded only once.
                    var imagIdlist = Core.Proxy.DataRequest.QueryList<string>(sql, null);

                    //异步 -1. 文字信息先到  2. 图片显示
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (ee, se) => {
                        foreach (string imagId in imagIdlist)
                        {
                            if (imagId!=null)
                            {
                                try
                                {
                                    //准备本地地址
                                    string path = dir + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                                    if (!Directory.Exists(dir))
                                        Directory.CreateDirectory(dir);
                                    ImageId = imagId;
                                    WebClient webClient = new WebClient();
                                    webClient.DownloadFile(FileServerURL + "/" + ImageId, path);
                                    ImageParamter temp = new ImageParamter();
                                    temp.ImageUrl = path;
                                    temp.ImageId = ImageId;
                                    // After the loop, ImageStr and ImageId refer to the last image
                                    // downloaded.
                                    ImageStr = path;
                                    Pictures1.Add(temp);
                                }
                                catch (Exception ex)
                                {
                                    // A failed download is reported, and the loop goes on with the
                                    // next id.
                                    MessageBox.Show(ex.Message);
                                }
                            }
                        }
                    };
                    bw.RunWorkerCompleted += (ew, sw) =>
                    {
                        Pictures = Pictures1;
                    };
                    bw.RunWorkerAsync();
                }               
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public void ImageDelete()
        {
            try
            {
                //从Pic数组中删除
                if (Pictures!=null)
                {
                    // Walks backwards so that RemoveAt does not shift entries not yet visited.
                    // Once the first match sets ImageStr to null, later entries match only if
                    // their ImageUrl is also null.
                    for (int i = Pictures.Count - 1; i >= 0; i--)
                    {
                        if (Pictures[i].ImageUrl == ImageStr)
                        {
                            Pictures.RemoveAt(i);
                            ImageStr = null;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") +":" + e.Message);
            }
        }
        private void Capture()
        {
            // Returns without effect once the camera window has been closed.
            if (_videoCaptureWindow == null)
            {
                return;
            }
            // The path returned by the camera window becomes the current image, as in ImageAdd.
            var path = _videoCaptureWindow.Capture();
            ImageStr = path;
            ImageParamter temp = new ImageParamter();
            temp.ImageUrl = ImageStr;
            Pictures.Add(temp);
        }

        public void Unloaded()
        {
            try
            {
                // Closing fires the Closed handler set in the constructor, which clears the field.
                if (_videoCaptureWindow != null)
                {
                    _videoCaptureWindow.Close();
                }
            }
            catch (Exception e)
            {
                // Errors raised while closing are shown in a separate text window rather than a
                // message box.
                var temp = new TextWindow();
                temp.Text = e.Message;
                temp.Show();
            }
        }
    }

}
