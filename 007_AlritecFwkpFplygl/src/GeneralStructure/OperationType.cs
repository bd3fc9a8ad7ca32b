namespace Alritec.Fwkp.Fplygl.GeneralStructure
{
    /// <summary>
    /// 操作类型
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// 入库读取
        /// </summary>
        mediumRead,
        /// <summary>
        /// 入库归还
        /// </summary>
        mediumReturn,
        /// <summary>
        /// 入库分配
        /// </summary>
        mediumAllocate,
        /// <summary>
        /// 入库回收
        /// </summary>
        mediumReclaim,
        /// <summary>
        /// 入库作废
        /// </summary>
        mediumRevoke,
        /// <summary>
        /// 网络拉取
        /// </summary>
        webDownload,
        /// <summary>
        /// 网络分配ing
        /// </summary>
        webExtensionAllocate,
        /// <summary>
        /// 网络分配
        /// </summary>
        webExtensionDownloadConfirm,
        /// <summary>
        /// 网络分配成功
        /// </summary>
        webExtensionDownloadSuccess,
        /// <summary>
        /// 网络退回
        /// </summary>
        webExtensionReturnConfirm,
        /// <summary>
        /// 网络退回成功
        /// </summary>
        webExtensionReturnSuccess,
        /// <summary>
        /// 网络回收
        /// </summary>
        webExtensionReclaimConfirm,
        /// <summary>
        /// 网络回收成功
        /// </summary>
        webExtensionReclaimSuccess,
    }
}
