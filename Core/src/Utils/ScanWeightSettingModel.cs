namespace Core.Utils
{
    /// <summary>
    /// 扫描称设置
    /// </summary>
    [System.Serializable]
    public class ScanWeightSettingModel
    {
        /// <summary>
        /// 串口名
        /// </summary>
        public string Name { get; set; }
    }
}
