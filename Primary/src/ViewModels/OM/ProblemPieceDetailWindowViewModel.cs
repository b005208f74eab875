/*
 * Backs the window that edits one problem-piece record. The caller sets Row to the chosen grid row
 * before the window loads. LoadedCommand then fills the status and type choice lists with the
 * distinct non-empty values already stored in t_order_abnormal. When Row is present, it also reads
 * that record's columns into Dic, keyed by the query's aliases. SaveCommand copies the editable
 * fields out of Dic into a JSON body and posts it to the update endpoint; on success it closes the
 * window with DialogResult true so the caller can refresh the row, while CancelCommand closes it
 * without a result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Microsoft.Practices.Prism.Commands;
using Newtonsoft.Json;
namespace Primary.ViewModels.OM
{
   /// <summary>
   /// Every property setter raises PropertyChanged with the property's name, so the window's
   /// bindings refresh when Loaded replaces the lists or Dic.
   /// </summary>
   internal class ProblemPieceDetailWindowViewModel: NotificationObject
    {
        /// <summary>
        /// 问题件状态
        /// </summary>
        List<string> _ProblemPieceStatus;

        /// <summary>
        /// 问题件类型
        /// </summary>
        List<string> _problemPieceType;

        /// <summary>
        /// 字典
        /// </summary>
        Dictionary<string, object> _dic;

        /// <summary>
        /// id
        /// </summary>
        int? _Id;

        /// <summary>
        /// 行数据
        /// </summary>
        DataRow _row;
        /// <summary>
        /// 页面加载
        /// </summary>
        public DelegateCommand LoadedCommand { get; set; }
        /// <summary>
        /// 保存
        /// </summary>
        public DelegateCommand<Window> SaveCommand { get; set; }
        /// <summary>
        /// 取消
        /// </summary>
        public DelegateCommand<Window> CancelCommand { get; set; }


        public List<string> ProblemPieceStatus
        {
            set
            {
                _ProblemPieceStatus = value;
                this.RaisePropertyChanged("ProblemPieceStatus");
            }
            get { return _ProblemPieceStatus; }
        }


        public List<string> ProblemPieceType
        {
            set
            {
                _problemPieceType = value;
                this.RaisePropertyChanged("ProblemPieceType");
            }
            get { return _problemPieceType; }
        }

        /// <summary>
        /// Holds the record read in Loaded. Save looks its keys up in upper case (ID, WAYBILLNUM,
        /// SCALEWEIGHT, ...), so the dictionary returned by QueryDictionary must carry the aliases
        /// from Loaded's query in that form. It stays unset when no Row was given.
        /// </summary>
        public Dictionary<string,object> Dic
        {
            set
            {
                _dic = value;
                this.RaisePropertyChanged("Dic");
            }
            get { return _dic; }
        }
        public int? Id
        {
            set
            {
                _Id = value;
                this.RaisePropertyChanged("Id");
            }
            get { return _Id; }
        }
        /// <summary>
        /// Assigned by the manage page before ShowDialog; Loaded reads its ID column, so it must be
        /// set before the window's Loaded event fires.
        /// </summary>
        public DataRow Row
        {
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
            get { return _row; }
        }

        public ProblemPieceDetailWindowViewModel()
        {
            this.LoadedCommand = new DelegateCommand(Loaded);
            this.SaveCommand = new DelegateCommand<Window>(Save);
            this.CancelCommand = new DelegateCommand<Window>(Cancel);

        }

        /// <summary>
        /// Both lists are recreated on every load, so a repeated Loaded event does not duplicate
        /// entries. Each list raises PropertyChanged when assigned while still empty; the later Add
        /// calls on the same List&lt;string&gt; raise no change notification.
        /// </summary>
        private void Loaded()
        {
            //获取问题件状态
            ProblemPieceStatus = new List<string>();
            //获取问题件类型
            ProblemPieceType = new List<string>();

            //获取问题件状态
            var query = DataRequest.Query(String.Format(
                @"select distinct(status)status from t_order_abnormal"
            ));
            if (query != null&&query.Rows.Count>0)
            {
                foreach (DataRow row in query.Rows)
                {
                    // A null STATUS comes back as DBNull, whose ToString is an empty string, so
                    // such rows are skipped rather than added as a blank choice.
                    if (!String.IsNullOrEmpty(row["STATUS"].ToString()))
                    {
                        ProblemPieceStatus.Add(row["STATUS"].ToString());
                    }
                }
            }
            //获取问题件类型
            query = DataRequest.Query(String.Format(
                   @"select distinct (type) type from t_order_abnormal"
               ));
            if (query != null && query.Rows.Count > 0)
            {
                foreach (DataRow row in query.Rows)
                {
                    if (!String.IsNullOrEmpty(row["TYPE"].ToString()))
                    {
                        ProblemPieceType.Add(row["TYPE"].ToString());
                    }
                }
            }
            // Without a Row the choice lists still load, but Id and Dic stay unset and Save has
            // nothing to read.
            if (Row != null)
            {
                Id = Core.Proxy.Converter.Convert<int?>(Row["ID"]);
                Dic = DataRequest.QueryDictionary(
                     $@" 
                                                                           select t.id            id,
                                                                           t.waybill_num   waybillnum,
                                                                           t.check_in_site checkinsite,
                                                                           t.referer       referer,
                                                                           t.snapshot      snapshot,
                                                                           t.shapshot_time shapshottime,
                                                                           t.type          type,
                                                                           t.description   description,
                                                                           t.status        status,
                                                                           t.visibility    visibility,
                                                                           t.amount        amount,
                                                                           t.create_user   createuser,
                                                                           t.create_date   createdate,
                                                                           t.modify_user   modifyuser,
                                                                           t.modify_date   modifydate,
                                                                           t.memo1         memo1,
                                                                           t.memo2         memo2,
                                                                           t.memo3         memo3,
                                                                           t.memo4         memo4,
                                                                           t.memo5         memo5,
                                                                           t.scale_weight  scaleweight,
                                                                           t.length        length,
                                                                           t.width         width,
                                                                           t.height        height
                                                                      from t_order_abnormal t
                                                                     where 1 = 1
                                                                       and t.id = {Id}", true

                    );
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        private void Save(Window win)
        {
            // Only these fields are posted; columns such as referer, snapshot, visibility and the
            // create and modify audit fields are read into Dic but never sent.
            var Pieceinfo = new
            {
                id = Core.Proxy.Converter.Convert<int?>(Dic["ID"]),                      //问题件id
                waybillNum = Core.Proxy.Converter.Convert<string>(Dic["WAYBILLNUM"]),    //运单号
                description = Core.Proxy.Converter.Convert<string>(Dic["DESCRIPTION"]),  //问题件描述
                status = Core.Proxy.Converter.Convert<string>(Dic["STATUS"]),            //状态
                type = Core.Proxy.Converter.Convert<string>(Dic["TYPE"]),                //类型
                amount = Core.Proxy.Converter.Convert<double?>(Dic["AMOUNT"]),           //金额
                memo1 = Core.Proxy.Converter.Convert<string>(Dic["MEMO1"]),              //备注1
                memo2 = Core.Proxy.Converter.Convert<string>(Dic["MEMO2"]),              //备注2
                memo3 = Core.Proxy.Converter.Convert<string>(Dic["MEMO3"]),              //备注3
                memo4 = Core.Proxy.Converter.Convert<string>(Dic["MEMO4"]),              //备注4
                memo5 = Core.Proxy.Converter.Convert<string>(Dic["MEMO5"]),              //备注5
                scaleWeight = Core.Proxy.Converter.Convert<double?>(Dic["SCALEWEIGHT"]), //称重
                length = Core.Proxy.Converter.Convert<double?>(Dic["LENGTH"]),           //长
                width = Core.Proxy.Converter.Convert<double?>(Dic["WIDTH"]),             //宽
                height = Core.Proxy.Converter.Convert<double?>(Dic["HEIGHT"])            //高
            };
            // The waybill number is the only required field; an empty or null value shows a
            // localized message and nothing is posted.
            if (String.IsNullOrEmpty(Pieceinfo.waybillNum))
            {
                MessageBox.Show(Language.Get("Lang.WaybillNumber") + Language.Get("Lang.IsRequired"));
                return;
            }
            var infoJson = JsonConvert.SerializeObject(Pieceinfo);
            try
            {

                // The JSON body uses the anonymous object's property names as written (id,
                // waybillNum, scaleWeight, ...). The update counts as done only when the returned
                // Status is exactly "success"; any other status keeps the window open with a
                // failure message.
                var Result = DataRequest.Post<string>("/orderAbnormal/update", infoJson, 300000, true);
                if (Result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // Setting DialogResult on a window opened with ShowDialog closes it and makes
                    // the manage page's DialogResult == true check pass, which triggers UpdateRow
                    // for this record.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                }

            }
            catch (Exception ex)
            {
                // The exception is written to the console and then rethrown unchanged.
                Console.WriteLine(ex);
                throw;
            }

        }
        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="win"></param>
        private void Cancel(Window win)
        {
            // Closing without setting DialogResult leaves it unset, so the manage page skips its
            // row refresh.
            win.Close();
        }


    }
}
