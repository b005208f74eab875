/*
 * LogUtil.Log holds one static Logger, created on first use, that all callers share and pass error
 * messages to.
 */
using System;
using System.Windows;

namespace Primary.Base.Utils.Logger
{
    #region Logger

    public class Logger
    {
        public void Error(String aStr)
        {
        }
    }

    #endregion

    #region Logger 工厂类

    public static class LogUtil
    {
        // 静态全局变量
        public static Logger Log = new Logger();
    }

    #endregion
}
