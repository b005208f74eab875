/*
 * Bundles the arguments for an operation into one carrier: an object, a string array, a dictionary
 * and up to five default string values. The static factories are the only way to build one, and
 * each passes the private constructor null for the parts it does not take. After construction the
 * object, the strings and the dictionary are readable only through getter-only properties, while
 * the five default values are public fields that can still be written.
 */
using System;
using System.Collections.Generic;

namespace  Primary.Base  
{
    public class ExecParam
    {
        /// <summary>
        /// The default slots start as empty strings and are overwritten in order from the list
        /// given to the constructor; slots past the end of the list keep the empty string.
        /// </summary>
        public string _DefParamValue1 = "";
        public string _DefParamValue2 = "";
        public string _DefParamValue3 = "";
        public string _DefParamValue4 = "";
        public string _DefParamValue5 = "";
        private object __ParamObject = null;
        private string[] __ParamStrings = null;
        private Dictionary<string, object> __ParamDictionary = null;

        #region 构造方法

        /// <summary>
        /// aParamStrings is a params array, so a factory that omits it passes an empty array, while
        /// SetParam() passes null itself. SetParam_Obj(x)._ParamStrings has length 0, but
        /// SetParam()._ParamStrings is null, so readers must handle both.
        /// </summary>
        private ExecParam(object aParamObject, List<string> aDefParamValue, Dictionary<string, object> aParamDictionary, params string[] aParamStrings)
        {
            this.__ParamObject = aParamObject;
            this.__ParamStrings = aParamStrings;
            this.__ParamDictionary = aParamDictionary;
            // A null list leaves all five defaults empty. A list of two fills slots 1 and 2 only,
            // and entries after the fifth are ignored.
            if (aDefParamValue != null)
            {
                if (aDefParamValue.Count >= 1)
                {
                    this._DefParamValue1 = aDefParamValue[0];
                }

                if (aDefParamValue.Count >= 2)
                {
                    this._DefParamValue2 = aDefParamValue[1];
                }

                if (aDefParamValue.Count >= 3)
                {
                    this._DefParamValue3 = aDefParamValue[2];
                }

                if (aDefParamValue.Count >= 4)
                {
                    this._DefParamValue4 = aDefParamValue[3];
                }

                if (aDefParamValue.Count >= 5)
                {
                    this._DefParamValue5 = aDefParamValue[4];
                }
            }
        }
        #endregion

        #region 类方法
        /// <summary>
        /// 封裝Object或者String参数设置ExecParam参数值       
        /// </summary>
        /// <param name="aParamObject">Object 类型参数</param>
        /// <param name="aDefParamValue">缺省参数</param>
        /// <param name="aParamStrings">字符串数组参数</param>
        /// <returns>ExecParam类型参数</returns>
        public static ExecParam SetParam_ObjOrLisOrStrs(Object aParamObject, List<string> aDefParamValue, params string[] aParamStrings)
        {
            // The dictionary is always null in this form.
            return new ExecParam(aParamObject, aDefParamValue, null, aParamStrings);
        }
        /// <summary>
        /// 封裝Object或者Dictionary参数设置ExecParam参数值       
        /// </summary>
        /// <param name="aParamObject">Object 类型参数</param>
        /// <param name="aParamDictionary">Dictionary类型参数</param>
        /// <param name="aParamStrings">String[] 类型参数</param>
        /// <returns>ExecParam类型参数</returns>
        public static ExecParam SetParam(object aParamObject, List<string> aDefParamValue, Dictionary<string, object> aParamDictionary, params string[] aParamStrings)
        {
            return new ExecParam(aParamObject, aDefParamValue, aParamDictionary, aParamStrings);
        }
        /// <summary>
        /// 封裝Object或者String参数设置ExecParam参数值       
        /// </summary>
        /// <param name="aParamObject">Object 类型参数</param>
        /// <param name="aParamDictionary">Dictionary类型参数</param>
        /// <param name="aParamStrings">String[] 类型参数</param>
        /// <returns>ExecParam类型参数</returns>
        public static ExecParam SetParam(object aParamObject, Dictionary<string, object> aParamDictionary, params string[] aParamStrings)
        {
            return new ExecParam(aParamObject, null, aParamDictionary, aParamStrings);
        }
        /// <summary>
        /// 封裝Object或者String参数设置ExecParam参数值       
        /// </summary>
        /// <param name="aParamObject">Object 类型参数</param>       
        /// <param name="aParamDictionary">Dictionary类型参数</param>
        /// <returns>ExecParam类型参数</returns>
        public static ExecParam SetParam_ObjOrDict(object aParamObject, Dictionary<string, object> aParamDictionary)
        {
            // Omitting the strings stores an empty array, not null.
            return new ExecParam(aParamObject, null, aParamDictionary);
        }
       

        /// <summary>
        /// 封裝Object或者String参数设置ExecParam参数值       
        /// </summary>
        /// <param name="aParamObject">Object 类型参数</param>
        /// <param name="aParamStrings">String[] 类型参数</param>
        /// <returns>ExecParam类型参数</returns>
        public static ExecParam SetParam(object aParamObject, params string[] aParamStrings)
        {
            return new ExecParam(aParamObject, null, null, aParamStrings);
        }

        /// <summary>
        /// 封裝Dictionary参数设置ExecParam参数值       
        /// </summary>      
        /// <param name="aParamDictionary">Dictionary类型参数</param>    
        /// <returns>ExecParam类型参数</returns>
        public static ExecParam SetParam_Dict( Dictionary<string, object> aParamDictionary)
        {
            return new ExecParam(null,null, aParamDictionary);
        }

        /// <summary>
        /// 封裝Object参数设置ExecParam参数值       
        /// </summary>
        /// <param name="aParamObject">Object 类型参数</param>      
        /// <returns>ExecParam类型参数</returns>
        public static ExecParam SetParam_Obj(object aParamObject)
        {
            return new ExecParam(aParamObject, null, null);
        }

        /// <summary>
        /// 封裝String参数设置ExecParam参数值       
        /// </summary>
        /// <param name="aParamStrings">String[] 类型参数</param>       
        /// <returns>ExecParam类型参数</returns>
        public static ExecParam SetParam_Strs(params string[] aParamStrings)
        {
            return new ExecParam(null,null,null,aParamStrings);
        }

        /// <summary>
        /// 不封装任何参数设置ExecParam参数值       
        /// </summary>    
        /// <returns>ExecParam类型参数</returns>
        public static ExecParam SetParam()
        {
            // The only factory here that passes null itself for the strings.
            return new ExecParam(null, null, null, null);
        }
        #endregion

        #region 公共属性

        /// <summary>
        /// Object类型参数
        /// </summary>
        public object _ParamObject
        {
            get
            {
                return this.__ParamObject;
            }
        }

        /// <summary>
        /// String[] 类型的参数
        /// </summary>
        public string[] _ParamStrings
        {
            get
            {
                // The constructor stores the references as passed and the getters return them
                // directly, so later changes to the caller's array or dictionary show up here.
                return this.__ParamStrings;
            }
        }
      
        /// <summary>
        /// Dictionary类型参数   
        /// </summary>
        public Dictionary<string, object> _ParamDictionary
        {
            get
            {
                return this.__ParamDictionary;
            }
        }
        #endregion
    }
}
