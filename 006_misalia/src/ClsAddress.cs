/*
 * Holds process-wide endpoint settings in static fields that the static constructor presets once
 * and the static properties can change later, and checks whether the service server answers.
 * TestUpdateIpPort reads the service IP and port, stops on an empty or non-positive value or on
 * anything that is not a literal IP address, and then calls the port overload of
 * TestNetConnectity, which tries a TCP connect. The single-argument overload sends an ICMP echo
 * instead and does not read the stored settings. Because all state is static, a value set by one
 * caller is seen by every other caller.
 */
using System;
using System.Text;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace misalia
{
    class ClsAddress
    {

        /// <summary>
        /// The constructor creates an object with no state of its own, so every instance reads and
        /// writes the same static values.
        /// </summary>
        public ClsAddress()
        {
        }
        // 服务IP
        private static string zip;
        /// <summary>
        /// 服务IP
        /// </summary>
        public static string Zip { get=>zip; set=>zip=value; }
        // 服务端口号
        private static long zport;
        /// <summary>
        /// 服务端口号
        /// </summary>
        public static long Zport { get=>zport; set=>zport=value; }
        // 报表IP
        private static string bip;
        /// <summary>
        /// 报表IP
        /// </summary>
        public static string Bip { get=>bip; set=>bip=value; }
        // 报表端口号
        private static long bport;
        /// <summary>
        /// 报表端口号
        /// </summary>
        public static long Bport { get=>bport; set=>bport=value; }
        // 升级IP
        private static string uip;
        /// <summary>
        /// 升级IP
        /// </summary>
        public static string Uip { get=>uip; set=>uip=value; }
        // 升级端口号
        private static long uport;
        /// <summary>
        /// 升级端口号
        /// </summary>
        public static long Uport { get=>uport; set=>uport=value; }
        // 清除卡控URL
        private static string forgetUrl;
        /// <summary>
        /// 清除卡控URL
        /// </summary>
        public static string ForgetUrl { get=>forgetUrl; set=>forgetUrl=value; }
        // 申请URL
        private static string applyUrl;
        /// <summary>
        /// 申请URL
        /// </summary>
        public static string ApplyUrl { get=>applyUrl; set=>applyUrl=value; }
        // 演示URL
        private static string fundemoUrl;
        /// <summary>
        /// 演示URL
        /// </summary>
        public static string FundemoUrl { get=>fundemoUrl; set=>fundemoUrl=value; }
        // 浏览URL
        private static string funviewUrl;
        /// <summary>
        /// 浏览URL
        /// </summary>
        public static string FunviewUrl { get=>funviewUrl; set=>funviewUrl=value; }
        // 打开网络URL
        private static string onlineUrl;
        /// <summary>
        /// 打开网络URL
        /// </summary>
        public static string OnlineUrl { get=>onlineUrl; set=>onlineUrl=value; }
        // 涉税问题咨询URL
        private static string questUrl;
        /// <summary>
        /// 涉税问题咨询URL
        /// </summary>
        public static string QuestUrl { get=>questUrl; set=>questUrl=value; }
        // 涉税问题答疑URL
        private static string answerUrl;
        /// <summary>
        /// 涉税问题答疑URL
        /// </summary>
        public static string AnswerUrl { get=>answerUrl; set=>answerUrl=value; }
        /// <summary>
        /// 生产配置
        /// </summary>
        static ClsAddress()
        {
            // These lines run once, before the first use of any ClsAddress member, and every later
            // read sees these defaults until a setter replaces them. With the ports left at 0,
            // TestUpdateIpPort returns false at its port check until Zport is given a positive
            // value.
            zip = "service.example";
            zport = 0;
            bip = "report.service.example";
            bport = 0;
            uip = "update.service.example";
            uport = 0;

            //去控URL
            forgetUrl = "dev/index.html";
            //申领URL
            applyUrl = "dev/mk01.html";
            //演示URL
            fundemoUrl = "demo.html";
            //浏览URL
            funviewUrl = "http://127.0.0.1:9066";
            //打开网络URL
            onlineUrl = @"http://bsdt.sd-n-tax.gov.cn/";
            //涉税问题咨询URL,工作人员登录后当前业务名称
            questUrl = @"http://consult.example/knowledge?coreType=15&certificate=";
            //涉税问题答疑URL,涉税问题咨询中的涉税问题标识(总局生产唯一且不重复标识)
            answerUrl = @"http://consult.example/answerBaidu?seqId=";
        }

        /// <summary>
        /// 判断是否能和指定的IP地址通信
        /// </summary>
        /// <param name="strIP">需要判断的IP地址</param>
        /// <returns></returns>
        public static bool TestNetConnectity(Object strIP)
        {
            // Sends one echo request and returns true only when the reply status is Success, so a
            // timeout, an unreachable host or any other status gives false. strIP must hold a
            // string, because any other type fails the cast at Send.
            Ping pingSender = new Ping();
            PingOptions options = new PingOptions();
            options.DontFragment = true;
            // The payload is a single zero byte: the one-byte array becomes a one-character ASCII
            // string and is turned back into the same one-byte buffer.
            String data = Encoding.ASCII.GetString(new byte[] { 0 });
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            // 超时时间
            int millisecondsTimeout = 120;
            // The 120 ms timeout limits how long this call blocks, and a slower reply counts as a
            // failure.
            PingReply reply;
            try
            {
                reply = pingSender.Send((string)strIP, millisecondsTimeout, buffer, options);
            }
            finally
            {
                pingSender.Dispose();
            }
            if (reply.Status == IPStatus.Success)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 判断是否能和指定的IP地址及端口通信
        /// </summary>
        /// <param name="strIp">指定的IP地址</param>
        /// <param name="nPort">指定的端口</param>
        /// <returns></returns>
        public static bool TestNetConnectity(object strIp, long nPort)
        {
            // Success means the TcpClient constructor finished a blocking connect and a stream was
            // obtained. Nothing is sent or read.
            try
            {
                // A null or non-string host, port 0 or a port outside the TCP range all make this
                // line fail. Each failure ends in the catch and returns false.
                using (TcpClient tcpClient = new TcpClient((string)strIp, (int)nPort))
                using (NetworkStream stream = tcpClient.GetStream())
                    return true;
            }
            catch (Exception ex)
            {
                // Every exception, whether a name lookup failure, a refused connection or a bad
                // argument, maps to the same false, so callers cannot tell the causes apart.
                return false;
            }
        }

        /// <summary>
        /// 判断是否能通信到服务器
        /// </summary>
        /// <returns></returns>
        public static bool TestUpdateIpPort()
        {
            // The result starts as false, so every early exit and every caught exception reports
            // the server as unreachable.
            bool result = false;
            try
            {
                // A null zip throws here, and the catch below turns that into false as well.
                if (zip.Length <= 0)
                    return result;
                // With the default port of 0 the method returns here.
                if (zport <= 0)
                    return result;
                System.Net.IPAddress ip;
                // Only a literal IPv4 or IPv6 address goes on to the connect test. A host name
                // such as the default Zip fails TryParse and leaves the result false, and no
                // lookup is made.
                if (System.Net.IPAddress.TryParse(zip, out ip))
                {
                    // The TCP connect, not a ping, decides the result. zip is passed as an object
                    // and cast back to a string inside the overload.
                    result = TestNetConnectity(zip, zport);
                }
            }
            catch (System.Exception e)
            {
            }
            return result;
        }

    }
}
