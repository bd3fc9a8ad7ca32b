namespace InvoiceVolumeFormatting
{
    using System.Collections.Generic;
    using Alritec.FTaxBase;

    /// <summary>
    /// 用于批量操作扩展数据库VolumeApply表的接口类
    /// </summary>
    internal interface IVolumeFormatStore
    {
        /// <summary>
        /// 插入
        /// </summary>
        /// <param name="volume">InvVolumeApp表结构</param>
        /// <param name="modelId">实体类编号字段对应的内容</param>
        /// <returns>是否成功</returns>
        bool SetVolumeFormat(InvVolumeApp volume, string modelId);

        /// <summary>
        /// 多条插入
        /// </summary>
        /// <param name="volumeFormat">插入的实体类</param>
        /// <returns>是否成功</returns>
        bool SetVolumeFormats(Dictionary<InvVolumeApp, string> volumeFormat);

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="volume">InvVolumeApp表结构</param>
        /// <param name="modelId">实体类编号字段对应的内容</param>
        /// <returns>是否成功</returns>
        bool UpdateVolumeFormat(InvVolumeApp volume, string modelId);

        /// <summary>
        /// 多条更新
        /// </summary>
        /// <param name="volumeFormat">更新的实体类</param>
        /// <returns>是否成功</returns>
        bool UpdateVolumeFormats(Dictionary<InvVolumeApp, string> volumeFormat);

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="volume">InvVolumeApp表结构</param>
        /// <returns>是否成功</returns>
        bool DeleteVolumeFormat(InvVolumeApp volume);
        
        /// <summary>
        /// 查询
        /// </summary>
        /// <returns>查询结果</returns>
        Dictionary<InvVolumeApp, string> GetVolumeFormats();

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="volumes">提取实体类</param>
        /// <param name="modelIDs">提取实体类编号字段</param>
        void GetVolumeFormats(
            out List<InvVolumeApp> volumes,
            out List<string> modelIDs);

        /// <summary>
        /// 获取渠道编码
        /// </summary>
        /// <param name="volume">实体类</param>
        /// <returns>渠道编码</returns>
        string GetVolumeFormat(InvVolumeApp volume);

    }
}
