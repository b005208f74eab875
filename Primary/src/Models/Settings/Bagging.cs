/*
 * Holds the spoken prompt texts for bagging, each of which can be set, for example from saved
 * settings, or left blank. Every getter falls back to Language.Get with its own
 * Lang.Speech.Bagging key when the field is null, empty or whitespace, and stores the result in
 * the field. Once a field holds non-blank text, later reads return it without another lookup, and
 * because the class is Serializable, fields filled this way are serialized along with those that
 * were set.
 */
using Core.Proxy;
using System;

namespace Primary.Models.Settings
{
    [Serializable]
    public class Bagging
    {
        /// <summary>
        /// 包裹尚未完成提示
        /// </summary>
        private string _orderBoxNumRequired;
        /// <summary>
        /// Assigning null, an empty string or whitespace does not clear the prompt: the next read
        /// replaces it with the text for Lang.Speech.Bagging.OrderBoxNumRequired.
        /// </summary>
        public string OrderBoxNumRequired
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_orderBoxNumRequired))
                {
                    _orderBoxNumRequired = Language.Get("Lang.Speech.Bagging.OrderBoxNumRequired");
                }
                return _orderBoxNumRequired;
            }
            set
            {
                _orderBoxNumRequired = value;
            }
        }

        /// <summary>
        /// 订单已处理提示
        /// </summary>
        private string _orderProcessed;
        /// <summary>
        /// If Language.Get itself returns blank text, the field stays blank and every read of
        /// OrderProcessed repeats the lookup.
        /// </summary>
        public string OrderProcessed
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_orderProcessed))
                {
                    _orderProcessed = Language.Get("Lang.Speech.Bagging.OrderProcessed");
                }
                return _orderProcessed;
            }
            set
            {
                _orderProcessed = value;
            }
        }
        /// <summary>
        /// 录入成功提示
        /// </summary>
        private string _inputSuccess;
        /// <summary>
        /// A value set before the first read wins; the key Lang.Speech.Bagging.InputSuccess is
        /// consulted only while the field is blank.
        /// </summary>
        public string InputSuccess
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_inputSuccess))
                {
                    _inputSuccess = Language.Get("Lang.Speech.Bagging.InputSuccess");
                }
                return _inputSuccess;
            }
            set
            {
                _inputSuccess = value;
            }
        }
        /// <summary>
        /// 保存成功提示
        /// </summary>
        private string _saveSuccess;
        /// <summary>
        /// Reading SaveSuccess has a side effect: it writes the looked-up text into _saveSuccess,
        /// so the getter is not a pure read.
        /// </summary>
        public string SaveSuccess
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_saveSuccess))
                {
                    _saveSuccess = Language.Get("Lang.Speech.Bagging.SaveSuccess");
                }
                return _saveSuccess;
            }
            set
            {
                _saveSuccess = value;
            }
        }
        /// <summary>
        /// 保存失败提示
        /// </summary>
        private string _saveFail;
        /// <summary>
        /// The lookup key ends in the property's own name, SaveFail, as it does for every prompt in
        /// this class.
        /// </summary>
        public string SaveFail
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_saveFail))
                {
                    _saveFail = Language.Get("Lang.Speech.Bagging.SaveFail");
                }
                return _saveFail;
            }
            set
            {
                _saveFail = value;
            }
        }
        /// <summary>
        /// 转发成功提示
        /// </summary>
        private string _forwardSuccess;
        /// <summary>
        /// Text stored here is not refreshed if the language changes later; only assigning a blank
        /// value makes the next read fetch it again.
        /// </summary>
        public string ForwardSuccess
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_forwardSuccess))
                {
                    _forwardSuccess = Language.Get("Lang.Speech.Bagging.ForwardSuccess");
                }
                return _forwardSuccess;
            }
            set
            {
                _forwardSuccess = value;
            }
        }
        /// <summary>
        /// 转发失败提示
        /// </summary>
        private string _forwardFail;
        /// <summary>
        /// Whitespace-only text counts as unset, so a prompt made only of spaces cannot be kept and
        /// is swapped for the ForwardFail text on read.
        /// </summary>
        public string ForwardFail
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_forwardFail))
                {
                    _forwardFail = Language.Get("Lang.Speech.Bagging.ForwardFail");
                }
                return _forwardFail;
            }
            set
            {
                _forwardFail = value;
            }
        }
        /// <summary>
        /// 装袋成功提示
        /// </summary>
        private string _baggingSuccess;
        /// <summary>
        /// Example: with the field unset, the first read stores
        /// Language.Get("Lang.Speech.Bagging.BaggingSuccess"), and a second read returns that same
        /// stored string.
        /// </summary>
        public string BaggingSuccess
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_baggingSuccess))
                {
                    _baggingSuccess = Language.Get("Lang.Speech.Bagging.BaggingSuccess");
                }
                return _baggingSuccess;
            }
            set
            {
                _baggingSuccess = value;
            }
        }

        /// <summary>
        /// 取消装袋失败提示
        /// </summary>
        private string _cancelBaggingFail;
        /// <summary>
        /// The fallback runs only in the getter; the setter stores whatever it is given, blank or
        /// not.
        /// </summary>
        public string CancelBaggingFail
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_cancelBaggingFail))
                {
                    _cancelBaggingFail = Language.Get("Lang.Speech.Bagging.CancelBaggingFail");
                }
                return _cancelBaggingFail;
            }
            set
            {
                _cancelBaggingFail = value;
            }
        }
        /// <summary>
        /// 装袋失败提示
        /// </summary>
        private string _baggingFail;
        /// <summary>
        /// Setting BaggingFail to a custom phrase replaces the localized default for this instance
        /// until a blank value is assigned.
        /// </summary>
        public string BaggingFail
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_baggingFail))
                {
                    _baggingFail = Language.Get("Lang.Speech.Bagging.BaggingFail");
                }
                return _baggingFail;
            }
            set
            {
                _baggingFail = value;
            }
        }
        /// <summary>
        /// 补打面单成功提示
        /// </summary>
        private string _printSuccess;
        /// <summary>
        /// Reads Lang.Speech.Bagging.PrintSuccess only while _printSuccess is blank.
        /// </summary>
        public string PrintSuccess
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_printSuccess))
                {
                    _printSuccess = Language.Get("Lang.Speech.Bagging.PrintSuccess");
                }
                return _printSuccess;
            }
            set
            {
                _printSuccess = value;
            }
        }
        /// <summary>
        /// 补打面单失败提示
        /// </summary>
        private string _printFail;
        /// <summary>
        /// A new prompt added after PrintFail needs its own backing field, key and blank check to
        /// get a default.
        /// </summary>
        public string PrintFail
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_printFail))
                {
                    _printFail = Language.Get("Lang.Speech.Bagging.PrintFail");
                }
                return _printFail;
            }
            set
            {
                _printFail = value;
            }
        }
    }
}
