/*
 * Keeps one cached instance per type and persists it with DataContractSerializer to a file in the
 * current working directory. The file name is the lowercase hex MD5 hash of the type's full name:
 * 32 characters with no extension. Get<T> returns the cached instance, loading it from that file
 * on first use and falling back to a new instance if loading fails. Save<T> writes the cached
 * instance back. Get<T> must run before Save<T> for a type, because Save reads the dictionary
 * through the indexer, which throws for a missing key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace Core.Proxy
{
    public class SerializeUtils
    {
        static Dictionary<Type, Object> dic = new Dictionary<Type, Object>();



        public static T Get<T>()
        {
            if (!dic.ContainsKey(typeof(T)))
            {
                dic[typeof(T)] = null;
            }
            if (dic[typeof(T)] == null)
            {
                dic[typeof(T)] = Deserialize<T>();
            }
            if (dic[typeof(T)] == null)
            {
                dic[typeof(T)] = Activator.CreateInstance<T>();
            }
            return (T)dic[typeof(T)];
        }

        public static void Save<T>()
        {
            if (dic[typeof(T)] == null)
            {
                Serialize(Get<T>());
            }
            else
            {
                Serialize(dic[typeof(T)]);
            }
        }

        public static void Serialize(Object graph)
        {
            // FileMode.Create overwrites an existing file, so each save replaces the previous
            // contents.
            using (FileStream stream = new FileStream(Md5(graph.GetType().FullName), FileMode.Create))
            {
                DataContractSerializer serializer = new DataContractSerializer(graph.GetType());
                serializer.WriteObject(stream, graph);
            }
        }

        public static T Deserialize<T>()
        {
                String path = Md5(typeof(T).FullName);
            try
            {
                T request;
                using (FileStream stream = new FileStream(path, FileMode.Open))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                    request = (T)serializer.ReadObject(stream);
                }
                return request;
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or mismatched content, yields default(T),
                // which Get then replaces with a new instance.
                return default(T);
            }
        
        }

        static String Md5(Type type)
        {
            return Md5(type.FullName);
        }

        static String Md5(String str)
        {
            MD5 md5 = MD5.Create();
            //加密后是一个字节类型的数组
            byte[] encypStr = md5.ComputeHash(Encoding.Default.GetBytes(str));
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < encypStr.Length; i++)
            {
                builder.Append(encypStr[i].ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
