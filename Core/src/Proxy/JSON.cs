/*
 * Defines the data-contract shape of a query reply table and wraps DataContractJsonSerializer to
 * turn objects into JSON strings and back. JSONTable holds column metadata plus rows of cells;
 * DataRequest reads ColumnMeta for names, Java type names and 1-based Idx positions. Both JSON
 * methods use UTF-8 and the same yyyy-MM-dd HH:mm:ss date format, so dates written by Serialize
 * are read back by Deserialize.
 */
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Core.Proxy
{
    [DataContract]
    public class JSONTable
    {
        [DataMember]
        public int ColumnCount { get; set; }
        [DataMember]
        public string[] ColumnNames { get; set; }
        [DataMember]
        public ColumnMeta[] ColumnMeta { get; set; }
        /// <summary>
        /// There is one inner array per row, with cells in column order; DataRequest indexes them
        /// by position.
        /// </summary>
        [DataMember]
        public object[][] Data { get; set; }
    }

    [DataContract]
    public class ColumnMeta
    {
        [DataMember]
        public int Idx { get; set; }
        [DataMember]
        public int DisplaySize { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Precision { get; set; }
        [DataMember]
        public int Scale { get; set; }
        [DataMember]
        public string DBType { get; set; }
        [DataMember]
        public string JavaType { get; set; }

    }

    /// <summary>
    /// 自己封装的json返回数据格式的组织类和反序列化类。
    /// </summary>
    public class JSON
    {
        public static string Serialize<T>(T obj)
        {
            DataContractJsonSerializerSettings d = new DataContractJsonSerializerSettings();
            //设置时间格式
            d.DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat("yyyy-MM-dd HH:mm:ss");
            // The serializer is built for the runtime type of obj rather than T, so a derived
            // object keeps its own members; a null obj throws here.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType(),d);
            MemoryStream ms = new MemoryStream();
            serializer.WriteObject(ms, obj);
            string retVal = Encoding.UTF8.GetString(ms.ToArray());
            ms.Close();
            return retVal;
        }


        public static T Deserialize<T>(string json)
        {
            DataContractJsonSerializerSettings d = new DataContractJsonSerializerSettings();
            //设置时间格式
            d.DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat("yyyy-MM-dd HH:mm:ss");
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T), d);
            // Invalid JSON or a mismatched shape makes ReadObject throw, and the exception goes to
            // the caller.
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json));
            T jsonResponse = (T)serializer.ReadObject(ms);
            ms.Close();
            return jsonResponse;
        }

       

    }
}
