/*
 * Sends SQL text with arguments, or arbitrary JSON or form bodies, to the server address read from
 * the "server.url" language resource, and turns the replies into DataTables, dictionaries, typed
 * objects or Result<T> wrappers. The Query overloads all funnel into the four-argument Query,
 * which QueryDictionary and QueryOne build on, while QueryList repeats the same HTTP exchange but
 * maps rows straight into objects. The JSON requests send Environmental.Account and
 * Environmental.Password, URL-encoded, as key and secret headers, so those must be set first, and
 * LogSetting.IsOpen gates every debug log call. Query, QueryDictionary and the Post methods catch
 * failures and return null, but QueryList lets exceptions reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using System.Windows;
using Newtonsoft.Json;
using NLog;

namespace Core.Proxy
{
	public class DataRequest
    {
        /// <summary>
        /// One NLog logger named after this class, shared by all the static methods.
        /// </summary>
        static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read again on every access, so a changed resource applies to the next request; a blank
        /// value makes Query, QueryDictionary and QueryList return null without sending anything.
        /// </summary>
        private static string BaseUrl { get { return Language.Get("server.url"); } }
        /// <summary>
        /// Posts {sql, args} as JSON to BaseUrl + "/data" and, on a "success" status, builds a
        /// DataTable from the returned column metadata and rows. With strict false each column is
        /// added by name only, so it gets the DataColumn default type, string; with strict true the
        /// Java type name picks the column type and each cell goes through Converter.Convert. Any
        /// failure, including a non-success status, logs the elapsed time, shows the message in a
        /// MessageBox and yields null.
        /// </summary>
        public static DataTable Query(string sql, object[] args, DataColumn[] columns, bool strict)
        {
            if (string.IsNullOrWhiteSpace(BaseUrl))
            {
                return null;
            }
            // The start time is kept as ticks so both the success path and the catch block can
            // subtract it to log the elapsed time.
            TimeSpan startT;
            startT =new TimeSpan(DateTime.Now.Ticks);
            try
            {
                // 准备请求...
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(BaseUrl + "/data");
                httpWebRequest.Accept = "application/json";
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";
                // The account and password are URL-encoded as UTF-8, so any non-ASCII characters
                // go out as %XX escapes in the header values.
                httpWebRequest.Headers.Add("key", HttpUtility.UrlEncode(Environmental.Account, Encoding.GetEncoding("UTF-8")));
                httpWebRequest.Headers.Add("secret", HttpUtility.UrlEncode(Environmental.Password, Encoding.GetEncoding("UTF-8")));
                httpWebRequest.KeepAlive = true;
                // 300000 ms is five minutes.
                httpWebRequest.Timeout = 300000;
                // Json序列化
                SQLQueryObject obj = new SQLQueryObject() { sql = sql, args = args };
                // Logging serializes the query a second time; any exception there is swallowed so
                // that logging cannot abort the request.
                try
                {
                    if (LogSetting.IsOpen)
                    {
                        _logger.Debug("查询:\n" + JSON.Serialize(obj));
                    }
                    
                }
                catch (Exception)
                {
                    
                }

                // 将Json字符串转为字节
                byte[] data = Encoding.GetEncoding("utf-8").GetBytes(JSON.Serialize(obj));
                // 写入请求流
                using (Stream inputStream = httpWebRequest.GetRequestStream())
                {
                    inputStream.Write(data, 0, data.Length);
                    inputStream.Close();
                }
                // 发起请求并获得响应
                StreamReader streamReader = new StreamReader(httpWebRequest.GetResponse().GetResponseStream());
                // 读取响应内容
                string body = streamReader.ReadToEnd();
              
                //获取结束的具体时间
                DateTime endDate = DateTime.Now;
              //计算具体时间
                TimeSpan endTime  =new TimeSpan(endDate.Ticks);
                // Duration keeps the span positive, and the text is built from Hours, so whole
                // days are dropped; for example, 62.5 s gives "0 h 1 min 2 s 500 ms ".
                TimeSpan ts = endTime.Subtract(startT).Duration();
                //计算时间差
                string dateDiff = ts.Hours.ToString() + " h " + ts.Minutes.ToString() + " min " + ts.Seconds.ToString() + " s " + ts.Milliseconds.ToString() +
                                " ms ";
                if (LogSetting.IsOpen)
                {
                    _logger.Debug("页面执行所用时间:"+ dateDiff);
                }
                //反序列化数据
                DataRequestResult<JSONTable> result = JSON.Deserialize<DataRequestResult<JSONTable>>(body);
                streamReader.Close();
                // Any status other than "success" throws with the server's message, which the
                // outer catch turns into a MessageBox and a null result.
                if (result.Status == DataRequestResult<JSONTable>.SUCCESS)
                {
                    DataTable dataTable = new DataTable();
                    JSONTable jsonTable = result.Data;
                    // Columns are created in ColumnMeta order, and the row loop below relies on
                    // that: cell row[i] goes into column i.
                    foreach (var item in jsonTable.ColumnMeta)
                    {
                        // A column added by name alone is string-typed, and cells are later stored
                        // as they arrive.
                        if (!strict)
                        {
                            dataTable.Columns.Add(item.Name);
                        }
                        else
                        {
                            Type type = null;
                            // Java class names map to Int16, Int32, Int64, decimal and DateTime;
                            // every other name becomes a string column.
                            if (item.JavaType.Equals("java.lang.Short"))
                            {
                                type = typeof(Int16);
                            }
                            else if (item.JavaType.Equals("java.lang.Integer"))
                            {
                                type = typeof(Int32);
                            }
                            else if (item.JavaType.Equals("java.lang.Long"))
                            {
                                type = typeof(Int64);
                            }
                            else if (item.JavaType.Equals("java.math.BigDecimal"))
                            {
                                type = typeof(decimal);
                            }
                            else if (item.JavaType.Equals("java.sql.Timestamp"))
                            {
                                type = typeof(DateTime);
                            }
                            else
                            {
                                type = typeof(string);
                            }
                            dataTable.Columns.Add(item.Name, type);
                        }
                    }
                    // Caller columns are appended after the server's columns, so the
                    // position-based row loop never writes them and they keep their default
                    // values. A name that clashes with a server column makes AddRange throw, which
                    // the outer catch handles.
                    if (columns != null && columns.Length > 0)
                    {
                        dataTable.Columns.AddRange(columns);
                    }
                    // Each JSON row is copied cell by cell by position; a row longer than the
                    // column count makes the indexer throw.
                    foreach (var row in jsonTable.Data)
                    {
                        DataRow temp = dataTable.NewRow();
                        for (int i = 0; i < row.Length; i++)
                        {
                            if (!strict)
                            {
                                temp[i] = row[i];
                            }
                            else
                            {

                                // DataType is the type chosen above; for example, a java.lang.Long
                                // cell is converted to Int64.
                                temp[i] = Converter.Convert(row[i], dataTable.Columns[i].DataType);
                            }
                        }
                        dataTable.Rows.Add(temp);
                    }
                    // The row count is only logged; any exception in logging is swallowed.
                    try
                    {
                        if (LogSetting.IsOpen)
                        {
                            _logger.Debug("返回的行数:"+dataTable?.Rows.Count);
                        }

                    }
                    catch (Exception)
                    {
                       
                    }
                    return dataTable;
                }
                else
                {
                    throw new Exception(result.Message);
                }
            }
            catch (Exception e)
            {
                //获取结束的具体时间
                DateTime endDate = DateTime.Now;
                //计算具体时间
                TimeSpan endTime = new TimeSpan(endDate.Ticks);
                // This is the same elapsed-time text as the success path, logged before the error
                // is shown.
                TimeSpan ts = endTime.Subtract(startT).Duration();
                //计算时间差
                string dateDiff = ts.Hours.ToString() + " h " + ts.Minutes.ToString() + " min " + ts.Seconds.ToString() + " s " + ts.Milliseconds.ToString() +
                                  " ms ";
                if (LogSetting.IsOpen)
                {
                    _logger.Debug("页面执行所用时间:" + dateDiff);
                }
                // Callers receive only null here, the same value they get when the server URL is
                // blank.
                MessageBox.Show(e.Message);
                return null;
            }

        }
        /// <summary>
        /// The overloads below fill in defaults (args null, columns null, strict false) and all end
        /// in the four-argument Query; a single DataColumn is wrapped in a one-element array.
        /// </summary>
        public static DataTable Query(string sql, object[] args, DataColumn[] columns)
        {
            return Query(sql, args, columns, false);
        }
        public static DataTable Query(string sql, object[] args, DataColumn column)
        {
            return Query(sql, args, new DataColumn[1] { column });
        }
        public static DataTable Query(string sql, object[] args, DataColumn column, bool strict)
        {
            return Query(sql, args, new DataColumn[1] { column }, strict);
        }
        public static DataTable Query(string sql, object[] args)
        {
            // The cast selects the DataColumn[] overload, because a bare null would match both the
            // DataColumn and the DataColumn[] parameters.
            return Query(sql, args, (DataColumn[])null);
        }
        public static DataTable Query(string sql, object[] args, bool strict)
        {
            return Query(sql, args, (DataColumn[])null, strict);
        }
        public static DataTable Query(string sql)
        {
            return Query(sql, null, (DataColumn[])null);
        }
        public static DataTable Query(string sql, bool strict)
        {
            return Query(sql, null, (DataColumn[])null, strict);
        }
        public static DataTable Query(string sql, DataColumn[] columns)
        {
            return Query(sql, null, columns);
        }
        public static DataTable Query(string sql, DataColumn[] columns, bool strict)
        {
            return Query(sql, null, columns, strict);
        }
        public static DataTable Query(string sql, DataColumn column)
        {
            return Query(sql, null, new DataColumn[1] { column });
        }
        public static DataTable Query(string sql, DataColumn column, bool strict)
        {
            return Query(sql, null, new DataColumn[1] { column }, strict);
        }

        /// <summary>
        /// 根据查询结果的情况返回对应的dictionary
        /// 查询结果为null, 则返回null
        /// 查询结果为1行, 则返回1行对应的dictionary
        /// 查询结果大于1行, 则返回第1行对应的dictionary
        /// </summary>
        public static Dictionary<string, object> QueryDictionary(string sql, object[] args, bool forceKey, bool strict)
        {
            if (string.IsNullOrWhiteSpace(BaseUrl))
            {
                return null;
            }
            try
            {
                // This resolves to the (sql, args, strict) overload, so no extra columns are added
                // to the table.
                DataTable dataTable = Query(sql, args, strict);
                if (dataTable.Rows.Count > 0)
                {
                    DataRow dataRow = dataTable.Rows[0];
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    foreach (DataColumn item in dataTable.Columns)
                    {
                        // Keys are the column names exactly as the server returned them, not
                        // camel-cased, and the values are the cells of row 0 as stored in the
                        // DataTable.
                        dic.Add(item.ColumnName, dataRow[item]);
                    }
                    return dic;
                }
                else
                {
                    if (dataTable.Rows.Count == 0)
                    {
                        // forceKey turns an empty result into a dictionary that maps every column
                        // name to null, so callers can read keys without a null check; without
                        // forceKey the method falls through to null.
                        if (forceKey)
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>();
                            foreach (DataColumn item in dataTable.Columns)
                            {
                                dic.Add(item.ColumnName, null);
                            }
                            return dic;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception while querying or building the dictionary is shown to the user,
                // and the method then returns null.
                MessageBox.Show(e.Message);
            }

            return null;
        }

        /// <summary>
        /// The shorter overloads default args to null, forceKey to false and strict to false.
        /// </summary>
        public static Dictionary<string, object> QueryDictionary(string sql, object[] args, bool forceKey)
        {
            return QueryDictionary(sql, args, forceKey, false);
        }
        public static Dictionary<string, object> QueryDictionary(string sql, bool forceKey)
        {
            return QueryDictionary(sql, null, forceKey);
        }
        public static Dictionary<string, object> QueryDictionary(string sql, object[] args)
        {
            return QueryDictionary(sql, args, false);
        }
        public static Dictionary<string, object> QueryDictionary(string sql, bool forceKey, bool strict)
        {
            return QueryDictionary(sql, null, forceKey, strict);
        }
        public static Dictionary<string, Object> QueryDictionary(string sql)
        {
            return QueryDictionary(sql, (object[])null, false);
        }

        /// <summary>
        /// 根据查询结果的情况返回对应的实体对象
        /// 查询结果为null, 则返回null
        /// 查询结果为1行, 则返回1行对应的对象
        /// 查询结果大于1行, 则返回第1行对应的对象
        /// </summary>
        public static T QueryOne<T>(string sql, object[] args = null)
        {
            // Uses the non-strict Query, so every server column is string-typed and
            // ToPropertyValue does the per-property conversion.
            DataTable dataTable = Query(sql, args);
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                DataRow dataRow = dataTable.Rows[0];
                DataColumnCollection columns = dataTable.Columns;
                //把查询到的结果插入到对象中并返回该对象。
                Type type = typeof(T);
                // Only string and the int, short, long, decimal and bool types, plain or nullable,
                // count as scalars; for these, the first column of the first row is converted and
                // returned. Any other T is built with Activator.CreateInstance, which needs a
                // parameterless constructor.
                if (type.Equals(typeof(string)) || type.Equals(typeof(int)) || type.Equals(typeof(int?)) || type.Equals(typeof(short)) || type.Equals(typeof(short?)) || type.Equals(typeof(long)) || type.Equals(typeof(long?)) || type.Equals(typeof(decimal)) || type.Equals(typeof(decimal?)) || type.Equals(typeof(bool)) || type.Equals(typeof(bool?)))
                {
                    T cast = Converter.Convert<T>(dataRow[0]);
                    return cast;
                }
                T obj = Activator.CreateInstance<T>();
                foreach (DataColumn column in columns)
                {
                    string realColumnName = column.ColumnName;
                    // Column names become property names through ToCamelCase; for example,
                    // ORDER_NO becomes OrderNo. GetProperty is case-sensitive, so a property
                    // spelled Orderno would not match.
                    string propertyName = PropertyUtils.ToCamelCase(column.ColumnName);
                    try
                    {
                        PropertyInfo property = type.GetProperty(propertyName);
                        if (property != null)
                        {
                            // A failed conversion, such as text that is not a number for an int
                            // property, throws into the catch below and leaves only that property
                            // at its default.
                            object v = ToPropertyValue(dataRow[realColumnName], property.PropertyType);
                            property.SetValue(obj, v);
                        }
                    }
                    catch (Exception)
                    {
                        //如果该属性没有,就直接跳过就行了,一般是因为查询出来的结果多了一个属性,但是类里面并没有定义这个属性.
                        continue;
                    }
                }
                return obj;
            }
            // No table or no rows gives default(T): null for classes and nullables, and zero or
            // false for plain value types.
            return default(T);
        }

        /// <summary>
        /// 根据查询结果得到一个列表
        /// </summary>
        public static List<T> QueryList<T>(string sql, object[] args = null)
        {
            // Unlike Query, this method has no outer catch: network errors, JSON errors and
            // non-success statuses all reach the caller as exceptions. It maps the JSON rows
            // straight into T without building a DataTable.
            if (string.IsNullOrWhiteSpace(BaseUrl))
            {
                return null;
            }
            
            // 准备请求...
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(BaseUrl + "/data");
            httpWebRequest.Accept = "application/json";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";
            httpWebRequest.Headers.Add("key", HttpUtility.UrlEncode(Environmental.Account, Encoding.GetEncoding("UTF-8")));
            httpWebRequest.Headers.Add("secret", HttpUtility.UrlEncode(Environmental.Password, Encoding.GetEncoding("UTF-8")));
            httpWebRequest.KeepAlive = true;
            httpWebRequest.Timeout = 300000;

            // Json序列化
            SQLQueryObject obj = new SQLQueryObject() { sql = sql, args = args };
            try
            {
                if (LogSetting.IsOpen) {
                    _logger.Debug("查询:\n"+ JSON.Serialize(obj));
                }
               
            }
            catch (Exception)
            {
                
            }

            // 将Json字符串转为字节
            byte[] data = Encoding.GetEncoding("utf-8").GetBytes(JSON.Serialize(obj));
            // 写入请求流
            using (Stream inputStream = httpWebRequest.GetRequestStream())
            {
                inputStream.Write(data, 0, data.Length);
                inputStream.Close();
            }
            // 发起请求并获得响应
            StreamReader streamReader = new StreamReader(httpWebRequest.GetResponse().GetResponseStream());
            // 读取响应内容
            string body = streamReader.ReadToEnd();
            //反序列化数据
            DataRequestResult<JSONTable> result = JSON.Deserialize<DataRequestResult<JSONTable>>(body);
            streamReader.Close();
            // A non-success status throws with the server message, which the caller receives
            // directly.
            if (result.Status == DataRequestResult<JSONTable>.SUCCESS)
            {
                List<T> list = new List<T>();
                JSONTable jsonTable = result.Data;
                foreach (var row in jsonTable.Data)
                {
                    // The scalar test matches the one in QueryOne; for scalar T, each row
                    // contributes only its first cell.
                    Type type = typeof(T);
                    //如果是简单类型
                    if (type.Equals(typeof(string)) || type.Equals(typeof(int)) || type.Equals(typeof(int?)) || type.Equals(typeof(short)) || type.Equals(typeof(short?)) || type.Equals(typeof(long)) || type.Equals(typeof(long?)) || type.Equals(typeof(decimal)) || type.Equals(typeof(decimal?)) || type.Equals(typeof(bool)) || type.Equals(typeof(bool?)))
                    {
                        list.Add(Converter.Convert<T>(row[0]));
                    }
                    else
                    {
                        T value = Activator.CreateInstance<T>();
                        foreach (var item in jsonTable.ColumnMeta)
                        {
                            string propertyName = PropertyUtils.ToCamelCase(item.Name);
                            try
                            {
                                PropertyInfo property = type.GetProperty(propertyName);
                                if (property != null)
                                {
                                    // Idx is 1-based, so the column with Idx 1 reads row[0]; the
                                    // cell is chosen by the metadata index, not by the loop
                                    // position.
                                    object v = ToPropertyValue(row[item.Idx - 1], property.PropertyType);
                                    property.SetValue(value, v);
                                }
                            }
                            catch (Exception)
                            {
                                //如果该属性没有,就直接跳过就行了,一般是因为查询出来的结果多了一个属性,但是类里面并没有定义这个属性.
                            }
                        }
                        list.Add(value);
                    }
                }

                try
                {
                    if (LogSetting.IsOpen) {
                        _logger.Debug("返回的数据行数:\n"+ list.Count);
                    }
                  

                }
                catch (Exception)
                {
                }
                return list;
            }
            else
            {
                // This exception is not caught inside the method.
                throw new Exception(result.Message);
            }
        }

        /// <summary>
        /// Null and DBNull give null; any other value goes through Convert.ChangeType to the
        /// nullable's underlying type, so raw 5L for an int? property becomes the int 5, which
        /// SetValue accepts. When SetValue receives null for a plain value-type property, it stores
        /// that type's zero value.
        /// </summary>
        private static object ToPropertyValue(object raw, Type propertyType)
        {
            if (raw == null || raw is DBNull)
            {
                return null;
            }
            return System.Convert.ChangeType(raw, Nullable.GetUnderlyingType(propertyType) ?? propertyType);
        }

        /// <summary>
        /// Posts json to BaseUrl + url with the key and secret headers and returns the raw response
        /// text, read as UTF-8. A null or empty json sends no body. Failures while getting or
        /// reading the response are logged and return null, and when alert is true they show the
        /// localized Lang.ConnectTimeout text whatever the real cause. Errors raised while opening
        /// the request stream occur before the try and reach the caller.
        /// </summary>
        public static string Post(string url, string json,int timeout =300000,bool alert =true)
        {
            //开始的时间
            TimeSpan startDate =new TimeSpan(DateTime.Now.Ticks);
            if (LogSetting.IsOpen)
            {
                _logger.Debug("提交数据到：" + BaseUrl + url+"超时设置"+timeout+"毫秒");
                _logger.Debug("提交内容："+ json);
            }

            string responseContent = string.Empty;
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(BaseUrl + url);
            httpWebRequest.Accept = "application/json";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";
            httpWebRequest.Headers.Add("key", HttpUtility.UrlEncode(Environmental.Account, Encoding.GetEncoding("UTF-8")));
            httpWebRequest.Headers.Add("secret", HttpUtility.UrlEncode(Environmental.Password, Encoding.GetEncoding("UTF-8")));
            httpWebRequest.KeepAlive = true;
            httpWebRequest.Timeout = timeout;
            // ContentLength is set only when a body is written.
            if (!string.IsNullOrEmpty(json))
            {
                var data = Encoding.UTF8.GetBytes(json);//把字符串转换为字节
                httpWebRequest.ContentLength = data.Length; //请求长度
                using (var reqStream = httpWebRequest.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);//向当前流中写入字节
                    reqStream.Close();
                }
            }

            //有时候需要解决请求中文编码乱码问题
            try
            {
                // A non-success HTTP status makes GetResponse throw a WebException, which ends in
                // the catch below; the using blocks dispose the stream and the reader.
                using (var stream = ((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream()) // 发起请求并获取返回流
                {
                    using (var sr = new StreamReader(stream, Encoding.UTF8))
                    {
                        responseContent = sr.ReadToEnd();
                        //获取结束的具体时间
                        DateTime endDate = DateTime.Now;
                        //计算具体时间
                        TimeSpan endTime = new TimeSpan(endDate.Ticks);
                        TimeSpan ts = endTime.Subtract(startDate).Duration();
                        //计算时间差
                        string dateDiff = ts.Hours.ToString() + " h " + ts.Minutes.ToString() + " min " + ts.Seconds.ToString() + " s " + ts.Milliseconds.ToString() +
                                          " ms ";
                        if (LogSetting.IsOpen)
                        {
                            _logger.Debug("页面执行所用时间:" + dateDiff);
                        }
                    }
                }
                if (LogSetting.IsOpen)
                {
                    _logger.Debug("服务器返回："+ responseContent);
                }
              
                return responseContent;

            }
            catch (Exception ex)
            {
                //获取结束的具体时间
                DateTime endDate = DateTime.Now;
                //计算具体时间
                TimeSpan endTime = new TimeSpan(endDate.Ticks);
                TimeSpan ts = endTime.Subtract(startDate).Duration();
                //计算时间差
                string dateDiff = ts.Hours.ToString() + " h " + ts.Minutes.ToString() + " min " + ts.Seconds.ToString() + " s " + ts.Milliseconds.ToString() +
                                  " ms ";
                if (LogSetting.IsOpen)
                {
                    _logger.Debug("请求服务器失败:"+ex.Message);
                    _logger.Debug("页面执行所用时间:" + dateDiff);
                }
                // With alert false, the caller sees only the null return.
                if (alert)
                {
                    MessageBox.Show(Language.Get("Lang.ConnectTimeout"));
                }

                return null;
            }
        }

        public static Result<T> Post<T>(string url, string json,int timeout =300000, bool alert=true)
        {
            // A null reply becomes an empty string, because JsonConvert.DeserializeObject throws
            // on null while an empty string yields null; the caller therefore gets null instead of
            // an exception.
            var response = Post(url, json,timeout, alert);
            if (response == null)
            {
                response = "";
            }
            return JsonConvert.DeserializeObject<Result<T>>(response);
        }

        /// <summary>
        /// Sends dic as an application/x-www-form-urlencoded body and parses the reply into
        /// Result&lt;T&gt;; for example, {name: "a b", id: "7"} becomes name=a+b&amp;id=7. This
        /// overload sets its own headers and sends no key or secret. Every exception, including a
        /// null dic or unparsable JSON, is logged, shown when alert is true, and gives null.
        /// </summary>
        public static Result<T> Post<T>(string uri, Dictionary<string, string> dic ,int timeout =300000, bool alert = true)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                // i counts the pairs already written, so "&" goes only between pairs and never
                // before the first.
                int i = 0;
                foreach (var item in dic)
                {
                    if (i > 0)
                        builder.Append("&");
                    builder.AppendFormat("{0}={1}", HttpUtility.UrlEncode(item.Key, Encoding.UTF8), HttpUtility.UrlEncode(item.Value, Encoding.UTF8));
                    i++;
                }

                if (LogSetting.IsOpen)
                {
                    _logger.Debug( "提交数据到：" + BaseUrl + uri+"超时设置"+timeout+"毫秒");
                    _logger.Debug( "提交内容："+ builder?.ToString());
                }

                string responseContent = string.Empty;
                GC.Collect();
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(BaseUrl + uri);
                httpWebRequest.Method = "POST";
                httpWebRequest.UserAgent = "JNET/1.0";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.Headers.Add("x-requested-with", "XMLHttpRequest");
                httpWebRequest.Headers.Add("language", "zh_CN");
                httpWebRequest.Timeout = timeout;
                httpWebRequest.ProtocolVersion = new System.Version(1, 1);
                var data = Encoding.UTF8.GetBytes(builder.ToString());//把字符串转换为字节
                httpWebRequest.ContentLength = data.Length; //请求长度

                using (System.IO.Stream reqStream = httpWebRequest.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);//向当前流中写入字节
                    reqStream.Close();
                }

                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var sr = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                {
                    responseContent = sr.ReadToEnd();
                }
                if (LogSetting.IsOpen)
                {

                    _logger.Debug("服务器返回："+ responseContent);
                }
               
                // Closing the response releases its connection, and Abort then ends the request
                // object.
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
                if (httpWebRequest != null)
                {
                    httpWebRequest.Abort();
                }
                return JsonConvert.DeserializeObject<Result<T>>(responseContent);

            }
            catch (Exception ex)
            {
                if (LogSetting.IsOpen)
                {
                    _logger.Debug("请求服务器失败");
                }
                if (alert)
                {
                    MessageBox.Show(ex.Message);
                }

                return null;
            }
        }
    }

    /// <summary>
    /// The request body for the /data endpoint; DataContractJsonSerializer uses the lower-case
    /// property names as the JSON keys sql and args.
    /// </summary>
    [DataContract]
    internal class SQLQueryObject
    {
        [DataMember]
        public string sql { get; set; }
        [DataMember]
        public object[] args { get; set; }
    }

    /// <summary>
    /// The Newtonsoft.Json shape of a server reply used by the Post&lt;T&gt; methods; the
    /// attributes map the lower-case keys status, data and message.
    /// </summary>
    public class Result<T>
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("data")]
        public T Data { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }



    }
}
