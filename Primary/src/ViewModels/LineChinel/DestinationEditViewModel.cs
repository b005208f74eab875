/*
 * Edits one destination record in a dialog. Query loads the row for Id into the Data dictionary
 * and, when Id is set, loads that destination's postcodes into Postcode as one code per line. Save
 * reads the fields back out of Data, adds Postcode, and posts the JSON to an add or an update
 * endpoint, chosen by whether the loaded ID is empty. On success it closes the dialog with a true
 * result, and Cancel closes it with a false result. Query must have filled Data before Save runs,
 * because Save indexes Data by column name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Core.Proxy;
using Primary.Utils;
using Newtonsoft.Json;
using Microsoft.Practices.Prism.ViewModel;

namespace Primary.ViewModels.LineChinel
{
    public class DestinationEditViewModel : NotificationObject
    {
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }

        /// <summary>
        /// Selects the record that Query loads; while it is null, Query skips the postcode lookup.
        /// </summary>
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

        /// <summary>
        /// Save reads the keys ID, CODE, NAME, POSTCODE_EXPRESSION, PHONE_EXPRESSION and ALIAS from
        /// here, so a dictionary without one of them makes the indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        public Dictionary<string, object> Data
        {
            get
            { return _data; }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// Postcodes as text with one code per line; Query fills it by joining with CRLF, and Save
        /// sends it unchanged as postcodes.
        /// </summary>
        private string _postcode;
        public string Postcode
        {
            get { return _postcode; }
            set { _postcode = value; this.RaisePropertyChanged("Postcode"); }
        }


        public DestinationEditViewModel()
        {
            this.SaveCommand = new DelegateCommand<Window>(Save);
            this.CancelCommand = new DelegateCommand<Window>(Cancel);
            this.QueryCommand = new DelegateCommand(Query);
            // A new instance has no Id yet, so this first Query runs with a null parameter;
            // QueryCommand can run it again after Id is assigned.
            Query();
        }

        public void Save(Window win)
        {
            // The ID taken from the loaded row here, not the Id property, decides between add and
            // update below.
            var data = new
            {
                id = Converter.Convert<int?>(Data["ID"]),
                code = Converter.Convert<string>(Data["CODE"]),
                name = Converter.Convert<string>(Data["NAME"]),
                postcodeExpression = Converter.Convert<string>(Data["POSTCODE_EXPRESSION"]),
                phoneExpression = Converter.Convert<string>(Data["PHONE_EXPRESSION"]),
                alias = Converter.Convert<string>(Data["ALIAS"]),
                postcodes = this.Postcode,
            };

            // Stops without sending any request when the name is empty, as judged by DataCheck.
            if (DataCheck.IsNullOrEmpty(data.name, "Lang.Name")) return;


            string sJson = JsonConvert.SerializeObject(data);
            // A null ID means the row is new, so it goes to /des/add; otherwise it goes to
            // /des/update, and both branches show the same messages.
            if (data.id.HasValue == false)
            {
                var res = DataRequest.Post<int?>("/des/add", sJson, 300000);
                if (res.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult on a window opened with ShowDialog closes it and hands
                    // true back to the code that opened it.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + EH.Parse(res.Message));
                }
            }
            else
            {
                var res = DataRequest.Post<int?>("/des/update", sJson, 300000);
                if (res.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + EH.Parse(res.Message));
                }
            }

        }


        public void Cancel(Window win)
        {
            win.DialogResult = false;
        }


        public void Query()
        {
            try
            {
                // The alias column joins the record's own alias with every t_des_alias entry that
                // differs from it ignoring case, separated by ' | '; for example, own alias A with
                // extra aliases B and C gives 'A | B | C', while a null own alias leaves only the
                // aggregated part.
                string sql = @"
                                 select t.id,
                                       t.name,
                                       t.code,
                                       t.postcode_expression,
                                       t.phone_expression,
                                       t.memo,
                                       t.create_user,
                                       t.create_date,
                                       t.modify_user,
                                       t.modify_date,
                                       t.status,
                                       (select count(t3.postcode)
                                          from t_des_postcode t3
                                         where t3.des_id = 0) as postcode_count,
                                       (case
                                         when t.alias is null then
                                          tmp.alias
                                         else
                                          t.alias || ' | ' || tmp.alias
                                       end) alias
                                  from t_des t
                                  left join (select t1.des_id,
                                                    listagg(t1.alias, ' | ') within group(order by des_id) as alias
                                               from t_des_alias t1
                                              inner join t_des t2
                                                 on t1.des_id = t2.id
                                              where upper(t1.alias) != upper(t2.alias)
                                              group by des_id) tmp
                                    on t.id = tmp.des_id
                                 where t.id = ? ";

                // The single positional value fills the one ? placeholder in the statement.
                Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);
                //只有编辑状态下才查询邮编

            }
            catch (Exception ex)
            {
                // A failed lookup is only shown to the user, and Query still goes on to the
                // postcode step with whatever Data then holds.
                MessageBox.Show(ex.Message);
            }

            if (Id != null && Data != null)
            {
                // Codes are joined with CRLF, so a list of 100000 and 200000 becomes two lines in
                // Postcode.
                try
                {
                    //查询口岸所有邮编信息
                    List<string> PostCodes = DataRequest.QueryList<string>(@"select t.postcode from t_des_postcode t where t.des_id = ?", new object[] { Id });
                    //口岸邮编信息 
                    Postcode = string.Join("\r\n", PostCodes);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

        }

    }
}
