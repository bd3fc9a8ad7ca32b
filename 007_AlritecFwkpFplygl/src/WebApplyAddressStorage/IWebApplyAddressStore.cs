namespace WebApplyAddressStorage
{
    using System.Collections.Generic;
    using Alritec.Fwkp.Fplygl.GeneralStructure;

    /// <summary>
    /// 用于批量操作扩展数据库WebApplyAddressConfigTable的接口类
    /// </summary>
    internal interface IWebApplyAddressStore
    {
        /// <param name="address">WebApplyAddressInfo实体类</param>
        /// <param name="confirmed">是否确认</param>
        /// <returns>是否成功</returns>
        bool SetConfirmed(WebApplyAddressInfo address, bool confirmed);

        /// <param name="address">WebApplyAddressInfo实体类</param>
        /// <returns>是否成功</returns>
        bool Add(WebApplyAddressInfo address);

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="oldAddress">WebApplyAddressInfo实体类</param>
        /// <param name="newAddress">WebApplyAddressInfo实体类</param>
        /// <returns>是否成功</returns>
        bool Update(WebApplyAddressInfo oldAddress, WebApplyAddressInfo newAddress);

        /// <param name="address">WebApplyAddressInfo实体类</param>
        /// <returns>是否成功</returns>
        bool Remove(WebApplyAddressInfo address);

        /// <summary>
        /// 查询
        /// </summary>
        /// <returns>查询结果的第一条实体类</returns>
        WebApplyAddressInfo GetAddress();

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="addresses">提取出的实体类</param>
        /// <param name="sels">提取出的地址是否已经被选中的标识</param>
        void GetAllAddresses(out List<WebApplyAddressInfo> addresses, out List<bool> sels);
        
        /// <summary>
        /// WebApplyAddressConfigTable表的内容初始化
        /// </summary>
        void Reset();

        /// <summary>
        /// 查询的数量
        /// </summary>
        /// <returns>大于1用扩展界面，否则不用扩展界面</returns>
        int GetAddressCount();
    }
}
