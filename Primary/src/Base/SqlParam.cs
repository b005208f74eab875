/*
 * Packages a tag-based SQL request: a tag name and a major version parsed from one dotted string,
 * parameter values, and optional arrays of replacement keys and values. SqlTagParam is built only
 * through its static SetParam overloads and exposes what it parsed through getter-only properties.
 * SqlTagParamBase adds nothing of its own.
 */
using System;
using System.Collections.Generic;
namespace Primary.Base  
{
    public class SqlTagParamBase
    {
        public SqlTagParamBase()
        { 

        }
    }
    public class SqlTagParam : SqlTagParamBase
    {
        private string[] __ReplaceKey;
        private string[] __ReplaceValue;
        private string[] __Param;
        private string __SqlTag;
        private string __MajorVersion;
       
        #region  类方法
        /// <summary>
        /// 构造SqlTag执行的参数(替换部分值) 
        /// </summary>
        /// <param name="aSqlTagWithVersion">SQL标签  注:带各个版本后缀</param>
        /// <param name="aParam">SQL标签值</param>      
        /// <returns>SqlTagParam类型的执行参数</returns>
        public static SqlTagParam SetParam(string  aSqlTagAndMajorVersion, List<string> aParam)
        {
            // The list is copied into an array, so a null list throws before the constructor runs.
            return new SqlTagParam(aSqlTagAndMajorVersion, aParam.ToArray());
        }       
        /// <summary>
        /// 构造SqlTag执行的参数(替换部分值) 
        /// </summary>
        /// <param name="aSqlTagWithVersion">SQL标签  注:带各个版本后缀</param>
        /// <param name="aParam">SQL标签值</param>      
        /// <returns>SqlTagParam类型的执行参数</returns>
        public static SqlTagParam SetParam(string aSqlTagAndMajorVersion, params string[]aParam)
        {
            return new SqlTagParam(aSqlTagAndMajorVersion, aParam);
        }

        /// <summary>
        /// 构造SqlTag执行的参数(替换部分值)       
        /// </summary>     
        /// <param name="aSqlTagWithVersion">SQL标签  注:带各个版本后缀</param> 
        /// <param name="aReplaceKey">要替换的字符</param>
        /// <param name="aReplaceValue">要替换之后相同位置的字符</param>
        /// <param name="aParam">SQL标签值</param>      
        /// <returns>SqlTagParam类型的执行参数</returns>
        public static SqlTagParam SetParam(string aSqlTagAndMajorVersion, string[] aReplaceKey, string[] aReplaceValue, params string[] aParam)
        {
            // Keys and values are stored as given, and nothing checks that the two arrays have the
            // same length.
            return new SqlTagParam(aSqlTagAndMajorVersion, aReplaceKey, aReplaceValue, aParam);
        }
       
        private SqlTagParam(string aSqlTagAndMajorVersion, string[] aReplaceKey, string[] aReplaceValue, params string[] aParam)
        {
            // The input must contain a dot. "A" fails this check, shows an error box and returns,
            // leaving tag, version, keys, values and params all null on an object the factory
            // still returns.
            if (aSqlTagAndMajorVersion.Split(new char[] { '.' }).Length == 1)
            {
                System.Windows.MessageBox.Show("错误的SQL标签参数" + aSqlTagAndMajorVersion + "，缺少版本", "错误！！");
                return;
            }
            // Only the first two dot segments are used: "A.3" gives tag A and version 3, and
            // "A.3.1" also gives A and 3. The version stays a string, so "03" and "3" are
            // different.
            this.__SqlTag = aSqlTagAndMajorVersion.Split(new char[] { '.' })[0];
            this.__MajorVersion = aSqlTagAndMajorVersion.Split(new char[] { '.' })[1];
            this.__ReplaceKey = aReplaceKey;
            this.__ReplaceValue = aReplaceValue;
            this.__Param = aParam;
        }

        private SqlTagParam(string aSqlTagAndMajorVersion, params string[] aParam)
        {
            if (aSqlTagAndMajorVersion.Split(new char[] { '.' }).Length == 1)
            {
                System.Windows.MessageBox.Show("错误的SQL标签参数" + aSqlTagAndMajorVersion + "，缺少版本", "错误！！");
                return;
            }
            this.__SqlTag = aSqlTagAndMajorVersion.Split(new char[] { '.' })[0];
            this.__MajorVersion = aSqlTagAndMajorVersion.Split(new char[] { '.' })[1];
            // This form never has replacements, so _ReplaceKey and _ReplaceValue are null rather
            // than empty.
            this.__ReplaceKey =null;
            this.__ReplaceValue = null;
            this.__Param = aParam;
        }
        #endregion

        #region  公共属性
        public string[] _ReplaceKey
        {
            get
            {
                return this.__ReplaceKey;
            }
        }

        public string[] _ReplaceValue
        {
            get
            {
                return this.__ReplaceValue;
            }
        }
        public string[] _Param
        {
            get
            {
                return __Param;
            }
        }
        /// <summary>
        ///  静态SQl标签
        /// </summary>
        public  string _SqlTag
        {
            get
            {
                return this.__SqlTag;
            }
        }

        public string _MajorVersion
        {
            get
            {

                return this.__MajorVersion;
            }
        }
        #endregion
    }
}
