/*
 * Holds an invoice volume's base fields plus a machine number and an issue status, both strings.
 */
using Alritec.FTaxBase;

namespace Alritec.Fwkp.Fplygl.GeneralStructure
{
    /// <summary>
    /// 已发售发票发行结构,扩展自基础类InvVolumeApp,
    /// 增加了开票机号,发行状体
    /// </summary>
    public class ExtendedInvVolumeApp : InvVolumeApp
    {
        public string machineNum;
        public string volumeStatus;
    }
}
