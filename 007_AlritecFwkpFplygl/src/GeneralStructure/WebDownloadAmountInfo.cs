namespace Alritec.Fwkp.Fplygl.GeneralStructure
{
    /// <summary>
    /// 系统在线下载定额信息
    /// </summary>
    public class WebDownloadAmountInfo
    {
        /// <summary>
        /// 机器编号
        /// </summary>
        public string machineNum;
        /// <summary>
        /// 发票类型名称
        /// </summary>
        public string typeName;
        /// <summary>
        /// 发票类型代码
        /// </summary>
        public string typeCode;
        /// <summary>
        /// 起始号码
        /// </summary>
        public string startNum;
        /// <summary>
        /// 终止号码
        /// </summary>
        public string endNum;
        /// <summary>
        /// 份数
        /// </summary>
        public string count;
        /// <summary>
        /// 购买日期
        /// </summary>
        public string buyDate;
    }
}
