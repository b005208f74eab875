/*
 * Converts objects to and from UTF-8 JSON text with DataContractJsonSerializer, using the same
 * date format in both directions so dates written by Serialize are read back by Deserialize.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Primary.Utils
{
    /// <summary>
    /// JSON工具类
    /// </summary>
    class JSON
    {
        /// <summary> 
        /// 序列化 
        /// </summary> 
        public static string Serialize<T>(T obj)
        {
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
            settings.DateTimeFormat = new DateTimeFormat("yyyy-MM-dd HH:mm:ss");
            // Uses the runtime type of obj, so a derived instance is written with its own
            // contract; a null obj throws here.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType(), settings);

            MemoryStream stream = new MemoryStream();
            serializer.WriteObject(stream, obj);
            string szJson = Encoding.UTF8.GetString(stream.ToArray()); stream.Close();

            return szJson;
        }

        /// <summary> 
        /// 反序列化
        /// </summary> 
        public static T Deserialize<T>(string json)
        {
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
            settings.DateTimeFormat = new DateTimeFormat("yyyy-MM-dd HH:mm:ss");
            // Reads into the declared T rather than any runtime type, so the JSON must match T's
            // data contract.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T), settings);

            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json));

            T obj = (T)serializer.ReadObject(stream);

            stream.Close();

            return obj;
        }
    }


}
