/*
 * Carries the outcome of an operation: a success flag plus an optional return object, return
 * strings, error code and error values. Results are built only through the static SetResultOK,
 * SetResultNO and SetResultError factories, which pass the private constructor null for the parts
 * they do not set. The flag and the arrays are read-only afterwards, while the return object and
 * error code can still be replaced.
 */
using System;
namespace  Primary.Base  
{
    public class ExecResult
    {

        #region 私有变量
        private bool __Result;

        private Object __ReturnObject = null;

        private String[] __ReturnStrings = null;

        private string __ErrorCode = null;

        private string[] __ErrorValues = null;
        #endregion

        #region 构造方法

        /// <summary>
        /// aErrorValues is a params array. A factory passing a trailing "" stores a one-element
        /// array holding "", and one passing nothing stores an empty array.
        /// </summary>
        private ExecResult(bool aResult, object aReturnObject, String[] aReturnStrings, string aErrorCode, params string[] aErrorValues)
        {
            this.__Result = aResult;
            this.__ReturnObject = aReturnObject;
            this.__ReturnStrings = aReturnStrings;
            this.__ErrorValues = aErrorValues;
            this.__ErrorCode = aErrorCode;
        }

        #endregion

        #region 类方法

        /// <summary>
        /// 返回执行结果
        /// </summary>
        public static ExecResult SetResultOK()
        {
            // "" goes into the error code and no error values follow, so _ErrorCode is "" and
            // _ErrorValues is empty.
            return new ExecResult(true, null, null, "");
        }

        /// <summary>
        /// 返回执行结果
        /// </summary>
        public static ExecResult SetResultOK(object aReturnObject,params string[] aReturnStrings)
        {
            return new ExecResult(true, aReturnObject, aReturnStrings, "");
        }
        /// <summary>
        /// 返回执行结果
        /// </summary>
        public static ExecResult SetResultOK(object aReturnObject)
        {
            // Here the trailing "" lands in aErrorValues, so _ErrorCode is null and _ErrorValues
            // is [""], unlike the parameterless overload.
            return new ExecResult(true, aReturnObject, null, null, "");
        }

        /// <summary>
        /// 返回执行结果
        /// </summary>
        public static ExecResult SetResultOK(params string[] aReturnStrings)
        {
            return new ExecResult(true, null, aReturnStrings, "");
        }

        /// <summary>
        /// 返回执行结果
        /// </summary>
        public static ExecResult SetResultNO()
        {
            // SetResultNO and the parameterless SetResultError build the same result: false, a
            // null code and error values [""].
            return new ExecResult(false, null, null, null, "");
        }

        public static ExecResult SetResultError()
        {
            return new ExecResult(false, null, null, null, "");
        }

        public static ExecResult SetResultError(Object aReturnObject)
        {
            return new ExecResult(false, aReturnObject, null, null, "");
        }

        /// <summary>
        /// 返回执行结果
        /// </summary>
        public static ExecResult SetResultError(string aErrorCode, params string[] aErrorValues)
        {
            return new ExecResult(false, null, null, aErrorCode, aErrorValues);
        }
        /// <summary>
        /// 返回执行结果
        /// </summary>
        public static ExecResult SetResultError(string aErrorCode,object aReturnObject, params string[] aErrorValues)
        {
            return new ExecResult(false, aReturnObject, null, aErrorCode, aErrorValues);
        }

        /// <summary>
        /// 返回执行结果
        /// </summary>
        public static ExecResult SetResultError(params string[] aReturnStrings)
        {
            // The strings are stored as return strings, not error values; the error code is null
            // and the error values are empty.
            return new ExecResult(false, null, aReturnStrings, null);
        }
        #endregion

        #region 公共属性

        public bool _Result
        {
            get
            {
                return this.__Result;
            }
        }

        public object _ReturnObject
        {
            get
            {
                return this.__ReturnObject;
            }
            // _ReturnObject and _ErrorCode are the only parts that can change after construction;
            // _Result cannot.
            set
            {
                this.__ReturnObject = value;
            }
        }

        public String[] _ReturnStrings
        {
            get
            {
                return this.__ReturnStrings;
            }
        }


        public string _ErrorCode
        {
            get
            {
                return this.__ErrorCode;
            }
            set
            {
                this.__ErrorCode = value;
            }
        }

        public string[] _ErrorValues
        {
            get
            {
                return this.__ErrorValues;
            }
        }
        #endregion
    }
}
