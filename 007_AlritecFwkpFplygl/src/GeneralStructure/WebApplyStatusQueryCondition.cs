/*
 * Holds the string filters for querying online invoice applications: a date range, an apply status
 * and an invoice type.
 */
namespace Alritec.Fwkp.Fplygl.GeneralStructure
{
    public class WebApplyStatusQueryCondition
    {
        /// <summary>
        /// 领购开始日期
        /// </summary>
        public string startTime;
        /// <summary>
        /// 领购结束日期
        /// </summary>
        public string endTime;
        /// <summary>
        /// 领购状态
        /// </summary>
        public string status;
        /// <summary>
        /// 票种
        /// </summary>
        public string invType;
        /// <summary>
        /// 初始化新实例
        /// </summary>
        public WebApplyStatusQueryCondition()
        {
            // Every field starts as an empty string, so a new condition carries no null fields.
            this.startTime = string.Empty;
            this.endTime = string.Empty;
            this.status = string.Empty;
            this.invType = string.Empty;
        }
    }
}
