/*
 * Converts loosely typed values, such as database fields that may be DBNull, into a requested
 * type. The generic Convert calls the Type-based Convert. That method first maps null and DBNull,
 * rewrites the strings "True" and "False" for integer targets and "1" and "0" for bool targets,
 * and then calls System.Convert.ChangeType. IsNullableType decides whether a Nullable target is
 * converted through its underlying type. Any conversion failure yields the type's default value
 * instead of an exception.
 */
using System;
using System.ComponentModel;
using System.Dynamic;

namespace Core.Proxy
{
    /// <summary>
    /// 类型转换
    /// </summary>
    public class Converter
    {

        /// <summary>
        /// 将对象转换到指定类型
        /// </summary>
        /// <typeparam name="T">泛型类型</typeparam>
        /// <param name="value">待转换的值</param>
        /// <returns></returns>
        public static T Convert<T>(object value)
        {
            Type targetType = typeof(T);
            dynamic result = Convert(value, targetType);
            // DBNull comes back only for a null or DBNull value with a non-nullable value type, so
            // Convert<int>(DBNull.Value) gives 0.
            return result is DBNull ? default(T) : (T)result;
        }

        /// <summary>
        /// 将对象转换到指定类型
        /// </summary>
        /// <param name="value">待转换的值</param>
        /// <param name="type">要转换称的类型</param>
        /// <returns></returns>
        public static object Convert(object value, Type type)
        {
            try
            {

                if (IsNullableType(type))
                {
                    // Null and DBNull both map to null, which unboxes to an empty Nullable.
                    if (value == null || value == System.Convert.DBNull)
                    {
                        return null;
                    }
                    if (type.Equals(typeof(int?)) || type.Equals(typeof(short?)) || type.Equals(typeof(long?)) || type.Equals(typeof(decimal?)))
                    {
                        // The match is case-sensitive, so only "True" and "False" are rewritten;
                        // for example, "True" converted to int? yields 1.
                        if (value.Equals("True"))
                        {
                            value = 1;
                        }
                        else if (value.Equals("False"))
                        {
                            value = 0;
                        }
                    }
                    else if (type.Equals(typeof(bool?)))
                    {
                        // Only the string "1" or a boxed int 1 match here; a long 1 falls through
                        // to ChangeType instead.
                        if (value.Equals("1") || value.Equals(1))
                        {
                            value = true;
                        }
                        else if (value.Equals("0") || value.Equals(0))
                        {
                            value = false;
                        }
                    }
                    NullableConverter nullableConverter = new NullableConverter(type);
                    // Converting to the underlying type is enough, because a boxed int unboxes as
                    // int?.
                    value = System.Convert.ChangeType(value, nullableConverter.UnderlyingType);
                }
                else
                {
                    if (value == null || value == System.Convert.DBNull)
                    {
                        // Value types receive DBNull as a marker that Convert<T> turns into
                        // default(T); reference types get null.
                        return type.IsValueType ? System.Convert.DBNull : null;
                    }
                    if (type.Equals(typeof(int)) || type.Equals(typeof(short)) || type.Equals(typeof(long)) || type.Equals(typeof(decimal)))
                    {
                        if (value.Equals("True"))
                        {
                            value = 1;
                        }
                        else if (value.Equals("False"))
                        {
                            value = 0;
                        }
                    }
                    else if (type.Equals(typeof(bool)))
                    {
                        if (value.Equals("1") || value.Equals(1))
                        {
                            value = true;
                        }
                        else if (value.Equals("0") || value.Equals(0))
                        {
                            value = false;
                        }
                    }
                    value = System.Convert.ChangeType(value, type);
                }

                return value;
            }
            catch (Exception)
            {
                // A failure, such as "abc" converted to int, returns the type's default: 0 for
                // int, and null for reference and Nullable types.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
        }

        /// <summary>
        /// 判断当前类型是否是可以为 <c>null</c> 的类型
        /// </summary>
        /// <param name="theType">检测的类型</param>
        /// <returns>如果为可以为<c>null</c>则返回<c>true</c>,否则返回<c>false</c></returns>
        private static bool IsNullableType(Type theType)
        {
            return theType.IsGenericType && theType.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

    }
}
