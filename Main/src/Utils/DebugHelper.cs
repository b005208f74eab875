namespace Main.Utils
{
	/// <summary>
	/// 调试助手
	/// </summary>
	public static class DebugHelper
	{
		/// <summary>
		/// 是否调试
		/// </summary>
		public static bool IsDebug => false;
	}
}
