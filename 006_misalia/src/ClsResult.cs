/*
 * Reply status body holding a code, protocol content and a message. Each is a string serialized
 * through its private DataContract field and read through the matching property.
 */
using System;
using System.Runtime.Serialization;

namespace misalia
{
    /// <summary>
    /// POJO类 包信息 返回状态类
    /// </summary>
    [DataContract]
    class ClsResult
    {
        /// <summary>
        /// 返回状态码
        /// </summary>
        [DataMember]
        private String code;
        /// <summary>
        /// 协议内容
        /// </summary>
        [DataMember]
        private String data;
        /// <summary>
        /// 返回信息
        /// </summary>
        [DataMember]
        private String message;

        public String Code
        {
            get { return code; }
            set { code = value; }
        }

        public String Data
        {
            get { return data; }
            set { data = value; }
        }

        public String Message
        {
            get { return message; }
            set { message = value; }
        }
        /// <summary>
        /// A result built with new starts with empty strings rather than null in all three fields.
        /// </summary>
        public ClsResult()
        {
            code = "";
            data = "";
            message = "";
        }
    }
}
