namespace Core.Utils
{
    /// <summary>
    /// 体积扫描数据
    /// </summary>
    public class SizeCountingData
    {
        /// <summary>
        /// 条码号
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }

        /// <summary>
        /// 长度
        /// </summary>
        public decimal? Length { get; set; }

        /// <summary>
        /// 宽度
        /// </summary>
        public decimal? Width { get; set; }

        /// <summary>
        /// 高度
        /// </summary>
        public decimal? Height { get; set; }

        /// <summary>
        /// 照片
        /// </summary>
        public string Image { get; set; }
    }
}
