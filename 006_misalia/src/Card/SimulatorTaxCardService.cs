/*
 * Implements ITaxCardService by assembling every reply as an XML string in a StringBuilder, with
 * no XML library or I/O involved. The class has no fields, so calls share no state, need no setup
 * and may come in any order. Most parameters are never read: only skpbh, fpdm, fphm and fpqqlsh
 * are copied into replies, and only the issue and reversal replies read the clock. Each method is
 * marked NoInlining, which keeps the JIT from inlining it into its caller.
 */
using System;
using System.Text;

namespace misalia.Card
{
    /// <summary>
    /// 模拟税控服务（用于测试，返回 XML 字符串）
    /// </summary>
    class SimulatorTaxCardService : ITaxCardService
    {
        /// <summary>
        /// 安全码导入
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Aqmdr(string xmlIn)
        {
            // Every call returns the same string: xmlIn is never read, and nothing in the reply
            // depends on the caller.
            StringBuilder sb = new StringBuilder();
            sb.Append("<FWM_OUT>");
            sb.Append("<RETMSG>无需要导入的信息</RETMSG>");
            sb.Append("<RETCODE>-80060000</RETCODE>");
            sb.Append("<NSRSBH>110101111111111</NSRSBH>");
            sb.Append("<AQMBS>7329A863864CD1F174002D81FE84EEA1</AQMBS>");
            sb.Append("</FWM_OUT>");
            return sb.ToString();
        }

        /// <summary>
        /// 发票查询
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Fpcx(string nsrsbh, string skpbh, string skpmm, string zsmm, string fpdm, string fphm)
        {
            // Of the six arguments, only skpbh, fpdm and fphm reach the reply; nsrsbh, skpmm and
            // zsmm are ignored. Caller values are concatenated as given, so a null argument
            // becomes an empty element, such as <FPDM></FPDM>.
            StringBuilder sb = new StringBuilder();
            sb.Append("<FWM_OUT>");
            sb.Append("<RETMSG>查询成功</RETMSG>");
            sb.Append("<RETCODE>000000</RETCODE>"); //FWM_OUT.RETCODE
            // Echoes the caller's device number, so the reply names whatever skpbh was passed,
            // even an empty one.
            sb.Append("<SKPBH>" + skpbh + "</SKPBH>");//FWM_OUT.SKPBH
            sb.Append("<FPCXCOUNT>1</FPCXCOUNT>");
            // The spaces inside this string, and inside the closing tag and the FWM_IN opening
            // below, become whitespace text between elements in the output.
            sb.Append(" <FPMXLIST> ");//FWM_OUT.FPMXLIST
            sb.Append("<FPMXINFO>");//FWM_OUT.FPMXLIST.FPMXINFO
            // FPDM and FPHM are the only per-call values in this record. Every other field of the
            // single FPMXINFO entry is the same on every call.
            sb.Append("<FPDM>" + fpdm + "</FPDM>");//FWM_OUT.FPMXLIST.FPMXINFO.FPDM
            sb.Append("<FPHM>" + fphm + "</FPHM>");//FWM_OUT.FPMXLIST.FPMXINFO.FPHM
            sb.Append("<KPJH>1</KPJH>");
            sb.Append("<ZFBZ>N</ZFBZ>");
            sb.Append("<SSYF>201811</SSYF>");
            sb.Append("<KPRQ>2018-12-03 09:25:29</KPRQ>");
            sb.Append("<GFMC>示例购方贸易有限公司</GFMC>");
            sb.Append("<XSFMC>示例销方服务有限公司</XSFMC>");
            // The amounts agree with each other: HJJE 770.18 plus HJSE 74.82 gives the JSHJ total
            // of 845.00.
            sb.Append("<JSHJ>845.00</JSHJ>");
            sb.Append("<HJJE>770.18</HJJE>");
            sb.Append("<JSHJBF>8450</JSHJBF>");
            sb.Append("<HJSE>74.82</HJSE>");
            sb.Append("<BMBBH>27.0</BMBBH>");
            sb.Append("<YFP_DM></YFP_DM>");
            sb.Append("<YFP_HM></YFP_HM>");
            sb.Append("</FPMXINFO>");
            sb.Append(" </FPMXLIST>");
            // This FWM_IN block is nested inside FWM_OUT, after the invoice list and before the
            // trailing FPHXZ, SGBZ and FPCXCOUNT elements.
            sb.Append(" <FWM_IN>");//FWM_OUT.FWM_IN
            sb.Append("<DOIMP>False</DOIMP>");
            sb.Append("<DOSTATUS>False</DOSTATUS>");
            sb.Append("<RETRY>2</RETRY>");
            sb.Append("<GFMC>示例购方贸易有限公司</GFMC>");
            sb.Append("<GFMC>示例购方贸易有限公司</GFMC>");
            sb.Append("<GFSBH>100000058880005</GFSBH>");
            sb.Append("<XSFMC>示例销方服务有限公司</XSFMC>");
            sb.Append("<XSFMC>示例销方服务有限公司</XSFMC>");
            sb.Append("<XSFSBH>1234567890</XSFSBH>");
            sb.Append("<BMB>27.0</BMB>");
            sb.Append("<QYLX>01</QYLX>");
            sb.Append("</FWM_IN>");
            sb.Append("<FPHXZ>0</FPHXZ>");//FWM_OUT.FPHXZ
            sb.Append("<SGBZ>N</SGBZ>");//FWM_OUT.SGBZ
            sb.Append("<FPCXCOUNT>100</FPCXCOUNT>");//FWM_OUT.FPCXCOUNT
            sb.Append("</FWM_OUT>");
            return sb.ToString();
        }

        /// <summary>
        /// 发票开具
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Fpkj(string nsrsbh, string skpbh, string skpmm, string zsmm, string fpqqlsh, string xmlIn)
        {
            // Builds an issue reply. Only skpbh and fpqqlsh are used, and xmlIn is not read, so
            // every request yields the same invoice code and a clock-based number.
            StringBuilder sb = new StringBuilder();
            sb.Append("<FWM_OUT>");
            sb.Append("<SKPBH>" + skpbh + "</SKPBH>");
            sb.Append("<TPLMM>12345678</TPLMM>");
            sb.Append("<FPDM>033002500111</FPDM>");
            // The number is "34008888" followed by DateTime.Now in "ssffff" form, that is, two
            // digits of seconds and four digits of fraction. For example, at 09:25:29.1234 the
            // result is 34008888291234. The suffix starts over every minute, so two calls at the
            // same second and fraction produce the same number.
            sb.Append("<FPHM>34008888" + DateTime.Now.ToString("ssffff") + "</FPHM>");
            sb.Append("<KPJH>1</KPJH>");
            // Reads DateTime.Now a second time, separately from the read above. If a second
            // boundary falls between the two reads, FDSJ can be one second later than the seconds
            // digits in FPHM.
            sb.Append("<FDSJ>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</FDSJ>");
            // Left empty in this reply, whereas the reversal reply puts content inside FWMXML.
            sb.Append("<FWMXML>");
            sb.Append("</FWMXML>");
            // The caller's request serial number is returned unchanged, and a null argument gives
            // an empty element.
            sb.Append("<FPQQLSH>" + fpqqlsh + "</FPQQLSH>");
            sb.Append("<RETMSG>SUCCESS</RETMSG>");
            sb.Append("<RETCODE>0000</RETCODE>");
            sb.Append(" <FWM_IN>");
            sb.Append("<DOIMP>False</DOIMP>");
            sb.Append("<DOSTATUS>False</DOSTATUS>");
            sb.Append("<RETRY>1</RETRY>");
            sb.Append("<GFMC>示例购方贸易有限公司</GFMC>");
            sb.Append("<GFMC>示例购方贸易有限公司</GFMC>");
            sb.Append("<GFSBH>100000058880001</GFSBH>");
            sb.Append("<XSFMC>示例销方服务有限公司</XSFMC>");
            sb.Append("<XSFMC>示例销方服务有限公司</XSFMC>");
            sb.Append("<XSFSBH>1234567890</XSFSBH>");
            sb.Append("<BMB>27.0</BMB>");
            sb.Append("<QYLX>01</QYLX>");
            sb.Append("</FWM_IN>");
            sb.Append("</FWM_OUT>");
            return sb.ToString();
        }

        /// <summary>
        /// 发票红冲
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Fphc(string nsrsbh, string skpbh, string skpmm, string zsmm, string fpqqlsh, string xmlIn)
        {
            // Builds a reversal reply the same way as Fpkj. It echoes fpqqlsh and skpbh, takes
            // FPHM and FDSJ from the clock with the same two separate reads, and ignores xmlIn.
            StringBuilder sb = new StringBuilder();
            sb.Append("<FWM_OUT>");
            sb.Append("<FPQQLSH>" + fpqqlsh + "</FPQQLSH>");
            sb.Append("<SKPBH>" + skpbh + "</SKPBH>");
            sb.Append("<SGBZ>N</SGBZ>");
            // Uses the same "34008888" + "ssffff" scheme as the issue reply. Issuing and then
            // reversing within the same second and fraction would therefore give the same number.
            sb.Append("<FPHM>34008888" + DateTime.Now.ToString("ssffff") + "</FPHM>");
            sb.Append("<FDSJ>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</FDSJ>");
            sb.Append("<SFZB>Y</SFZB>");
            // The CDATA section makes the inner markup, including the leading processing
            // instruction, one text value of FWMXML instead of child elements. A parser returns it
            // as a single string, which the caller would have to parse again. Its FP_HM is fixed
            // and does not follow the outer clock-based FPHM.
            sb.Append("<FWMXML><![CDATA[<?ZMSDKPFWMRESULT   version=\"1.0\" ?>"+
                "<FPKJXX_PT>" +
                "<FP_SJ>" +
                "<BMB_BBH>27.0</BMB_BBH>" +
                "<KPDDM>1234567890</KPDDM>" +
                "<KPFSM>2</KPFSM>" +
                "<FP_DM>033002500111</FP_DM>" +
                "<FP_HM>34216629</FP_HM>" +
                "<YSHWXX>" +
                "<YSHWMC>*农产品*稻谷</YSHWMC>" +
                "<YSHWBM>1070300</YSHWBM>" +
                "<FLBM>1010203040000000000</FLBM>" +
                "<HSBZ>Y</HSBZ>" +
                "</YSHWXX>" +  
                "</FPKJXX_PT>]]></FWMXML>");
            // Unlike the issue reply, RETMSG and RETCODE come after FWMXML here. Element order
            // differs between methods, so readers should look elements up by name, not by
            // position.
            sb.Append("<RETMSG>成功</RETMSG>");
            sb.Append("<RETCODE>0000</RETCODE>");
            sb.Append("<FWM_IN>");
            sb.Append("<DOIMP>False</DOIMP>");
            sb.Append("<DOSTATUS>False</DOSTATUS>");
            sb.Append("<RETRY>1</RETRY>");
            sb.Append("<GFMC>示例购方贸易有限公司</GFMC>");
            sb.Append("<GFMC>示例购方贸易有限公司</GFMC>");
            sb.Append("<GFSBH>100000058880001</GFSBH>");
            sb.Append("<XSFMC>示例销方服务有限公司</XSFMC>");
            sb.Append("<XSFMC>示例销方服务有限公司</XSFMC>");
            sb.Append("<XSFSBH>1234567890</XSFSBH>");
            sb.Append("<BMB>27.0</BMB>");
            sb.Append("<QYLX>01</QYLX>");
            sb.Append("</FWM_IN>");
            sb.Append("</FWM_OUT>");
            return sb.ToString();

        }

        /// <summary>
        /// 设备状态查询
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Sbztcx(string nsrsbh, string skpbh, string skpmm, string zsmm, string xmlIn)
        {
            // Only skpbh is taken from the caller, and every other element is the same on each
            // call, including the FDSJ timestamp.
            StringBuilder sb = new StringBuilder();
            sb.Append("<FWM_OUT>");
            sb.Append("<ZYXX>052136</ZYXX>");
            // These four elements are always written empty, so a reader sees them present but with
            // no content.
            sb.Append("<ZDJSJ_XML_SJ></ZDJSJ_XML_SJ>");
            sb.Append("<ZDJSJ_XML_PT></ZDJSJ_XML_PT>");
            sb.Append("<ZDJSJ_XML_PT_YQBB></ZDJSJ_XML_PT_YQBB>");
            sb.Append("<ZDJSJ_XML_SJ_YQBB></ZDJSJ_XML_SJ_YQBB>");
            sb.Append("<QYLX>3</QYLX>");
            sb.Append("<SKPBH>" + skpbh + "</SKPBH>");
            sb.Append("<JQBH>499399</JQBH>");
            sb.Append("<FDSJ>2013-11-21 22:00:11</FDSJ>");
            sb.Append("<MYJ></MYJ>");
            sb.Append("<BMB>21.0</BMB>");
            sb.Append("<BSERR_NO>8100</BSERR_NO>");
            sb.Append("<BSMSG_ID>SWN00002</BSMSG_ID>");
            sb.Append("<RETMSG>查询成功</RETMSG>");
            sb.Append("<RETCODE>0000</RETCODE>");
            // This FWM_IN carries nothing but whitespace between its tags, because of the spaces
            // inside both appended strings.
            sb.Append(" <FWM_IN>");
            sb.Append(" </FWM_IN>");
            sb.Append("</FWM_OUT>");
            return sb.ToString();
        }

        /// <summary>
        /// 发票库存查询
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Fpkccx(string nsrsbh, string skpbh, string skpmm, string zsmm, string xmlIn)
        {
            // No argument is read, so every stock query, whatever its inputs, gets this same reply
            // with RETCODE 8108 and an FPCXCOUNT of 0.
            StringBuilder sb = new StringBuilder();

                    // The deeper indentation of these lines has no effect; they run straight after
                    // the builder is created.
                    sb.Append("<FWM_OUT>");
                    sb.Append("<RETMSG>中航信开票系统访问异常=>10014:开票系统记录不存在无法查询</RETMSG>");
                    sb.Append("<RETCODE>8108</RETCODE>");
                    sb.Append("<FWM_IN>");
                    sb.Append("</FWM_IN>");
                    sb.Append("<FPHXZ>1</FPHXZ>");
                    sb.Append("<SGBZ>N</SGBZ>");
                    sb.Append("<FPCXCOUNT>0</FPCXCOUNT>");
                    sb.Append("</FWM_OUT>");
            return sb.ToString();
        }

        /// <summary>
        /// 网络购票
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Wlgp(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            // svrIp and svrPort are never used, so no connection is attempted. The reply is fixed,
            // and the count of 12 in RETMSG appears only as text.
            StringBuilder sb = new StringBuilder();

            sb.Append("<FWM_OUT>");
            sb.Append("<TPLMM>546848</TPLMM>");
            sb.Append("<FDSJ>2013-11-21 22:00:11</FDSJ>");
            sb.Append("<BMB>21.0</BMB>");
            sb.Append("<BSERR_NO>0</BSERR_NO>");
            sb.Append("<BSMSG_ID>SWN00002</BSMSG_ID>");
            // The count exists only inside this message string; no separate element carries it.
            sb.Append("<RETMSG>网络购票过程处理完成，发票数量12</RETMSG>");
            sb.Append("<RETCODE>8103</RETCODE>");
            sb.Append("<FWM_IN>");
            sb.Append("</FWM_IN>");
            sb.Append("<FPHXZ>2</FPHXZ>");
            sb.Append("<SGBZ>N</SGBZ>");
            sb.Append("<FPCXCOUNT>0</FPCXCOUNT>");
            sb.Append("</FWM_OUT>");
            return sb.ToString();
        }

        /// <summary>
        /// 发票上传
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Fpsc(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            // Returns the same reply on every call. The upload totals in RETMSG never change, so a
            // caller that calls repeatedly sees 16 and 15 each time.
            StringBuilder sb = new StringBuilder();
            sb.Append("<FWM_OUT>");
            sb.Append("<TPLMM>540672230</TPLMM>");
            sb.Append("<FDSJ>2013-11-21 22:00:11</FDSJ>");
            sb.Append("<BMB>21.0</BMB>");
            sb.Append("<BSERR_NO>0</BSERR_NO>");
            sb.Append("<BSMSG_ID>SWN00002</BSMSG_ID>");
            sb.Append("<RETMSG>正在生成上传报文,上传总数：16,已上传15</RETMSG>");
            sb.Append("<RETCODE>8105</RETCODE>");
            sb.Append("<FWM_IN>");
            sb.Append("</FWM_IN>");
            sb.Append("<FPHXZ>2</FPHXZ>");
            sb.Append("<SGBZ>N</SGBZ>");
            sb.Append("<FPCXCOUNT>0</FPCXCOUNT>");
            sb.Append("</FWM_OUT>");
            return sb.ToString();
        }

        /// <summary>
        /// 发票上传进度
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Fpscjg(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            // The progress reply is fixed as well: RETCODE is always 8106 and the text never
            // changes. A caller that polls this method until the result changes will never see it
            // change.
            StringBuilder sb = new StringBuilder();
            sb.Append("<FWM_OUT>");
            sb.Append("<TPLMM>540672230</TPLMM>");
            sb.Append("<FDSJ>2013-11-21 22:00:11</FDSJ>");
            sb.Append("<BMB>21.0</BMB>");
            sb.Append("<BSERR_NO>0</BSERR_NO>");
            sb.Append("<BSMSG_ID>SWN00002</BSMSG_ID>");
            sb.Append("<RETMSG>判断发票缴销是否完成</RETMSG>");
            sb.Append("<RETCODE>8106</RETCODE>");
            sb.Append("<FWM_IN>");
            // The only element placed inside FWM_IN in this reply; the upload reply above leaves
            // FWM_IN empty.
            sb.Append("<FZJH>2</FZJH>");
            sb.Append("</FWM_IN>");
            sb.Append("<FPHXZ>2</FPHXZ>");
            sb.Append("<SGBZ>N</SGBZ>");
            sb.Append("<FPCXCOUNT>0</FPCXCOUNT>");
            sb.Append("</FWM_OUT>");
            return sb.ToString();
        }

        /// <summary>
        /// 数据抄报
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Sjcb(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            // Ignores all seven arguments and always returns RETCODE 0000 with the same RETMSG,
            // TPLMM and JQBH values.
            StringBuilder sb = new StringBuilder();
            sb.Append("<FWM_OUT>");
            // These four elements are written in a different order from the same four in the
            // status reply.
            sb.Append("<ZDJSJ_XML_SJ></ZDJSJ_XML_SJ>");
            sb.Append("<ZDJSJ_XML_PT></ZDJSJ_XML_PT>");
            sb.Append("<ZDJSJ_XML_SJ_YQBB></ZDJSJ_XML_SJ_YQBB>");
            sb.Append("<ZDJSJ_XML_PT_YQBB></ZDJSJ_XML_PT_YQBB>");
            sb.Append("<QYLX>3</QYLX>");
            sb.Append("<TPLMM>489028</TPLMM>");
            sb.Append("<JQBH>499399</JQBH>");
            sb.Append("<FDSJ>2013-11-21 22:00:11</FDSJ>");
            sb.Append("<MYJ></MYJ>");
            sb.Append("<BMB>21.0</BMB>");
            sb.Append("<BSERR_NO>8100</BSERR_NO>");
            sb.Append("<BSMSG_ID>SWN00002</BSMSG_ID>");
            sb.Append("<RETMSG>开票记录已成功更新为发送台账</RETMSG>");
            sb.Append("<RETCODE>0000</RETCODE>");
            sb.Append("<FWM_IN>");
            sb.Append("</FWM_IN>");
            sb.Append("</FWM_OUT>");
            return sb.ToString();
        }

        /// <summary>
        /// 汇总申报
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Jkfx(string nsrsbh, string skpbh, string skpmm, string zsmm, string svrIp, string svrPort, string xmlIn)
        {
            // Ignores all arguments and returns a fixed reply with RETCODE 0000 and HZSBFS set to
            // 2 inside FWM_IN.
            StringBuilder sb = new StringBuilder();
            sb.Append("<FWM_OUT>");
            sb.Append("<TPLMM>613632</TPLMM>");
            sb.Append("<FDSJ>2013-11-21 22:00:11</FDSJ>");
            sb.Append("<BMB>21.0</BMB>");
            sb.Append("<BSERR_NO>0</BSERR_NO>");
            sb.Append("<BSMSG_ID>SWN00002</BSMSG_ID>");
            sb.Append("<RETMSG>接口返回成功</RETMSG>");
            sb.Append("<RETCODE>0000</RETCODE>");
            sb.Append("<FWM_IN>");
            sb.Append("<HZSBFS>2</HZSBFS>");
            sb.Append("</FWM_IN>");
            sb.Append("<FPHXZ>2</FPHXZ>");
            sb.Append("<SGBZ>N</SGBZ>");
            sb.Append("<FPCXCOUNT>0</FPCXCOUNT>");
            // JKFXRZXH is the same constant string on every call, so it cannot tell one
            // declaration from another.
            sb.Append("<JKFXRZXH>C2A380B8C66714ACE05397127A0097BC</JKFXRZXH>");
            sb.Append("</FWM_OUT>");
            return sb.ToString();
        }
    }
}
