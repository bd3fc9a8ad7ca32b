/*
 * Converts objects to JSON text and parses JSON text back into fixed response and request types,
 * all with DataContractJsonSerializer over an in-memory UTF-8 stream. Each parser repeats the same
 * create, read and dispose steps for its own target type.
 */
using System.Text;
using System.Runtime.Serialization.Json;
using System.IO;


namespace misalia
{
    class ClsJsonTools
    {

        /// <summary>
        /// 将对象转换成JSON格式的字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ObjectToJson(object obj)
        {
            // The serializer is built from the runtime type, so a subclass such as ClsFileData
            // also writes its inherited fields; a null obj throws here.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(obj.GetType());
            MemoryStream ms = new MemoryStream();
            ser.WriteObject(ms, obj);
            // Writing leaves the position at the end; without rewinding, Read would copy nothing
            // and the result would be a string of NUL characters.
            ms.Position = 0;
            byte[] buffer = new byte[ms.Length];
            ms.Read(buffer, 0, (int)ms.Length);
            // The serializer writes UTF-8 without a byte-order mark, so decoding as UTF-8 returns
            // the JSON text unchanged.
            return Encoding.UTF8.GetString(buffer);
        }


        /// <summary>
        /// 从一个JSON字符串生成对象信息，相应进行转换
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static ClsResPara JsonToObject(object json)
        {
            // This instance only supplies the type; ReadObject returns a separate object built
            // without running any constructor.
            ClsResPara pc = new ClsResPara();
            // The argument is cast to string, so passing any other type throws
            // InvalidCastException before parsing starts.
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes((string)json));
            try
            {

                DataContractJsonSerializer desere =
                new DataContractJsonSerializer(pc.GetType());
                // Malformed JSON raises SerializationException, which reaches the caller after the
                // finally block disposes the stream.
                return (ClsResPara)desere.ReadObject(ms);

            }
            finally
            {
                if (ms != null) ms.Dispose();
            }
        }

        /// <summary>
        /// 从一个JSON字符串生成对象信息，相应进行转换
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static ClsResult JsonToClsResult(object json)
        {
            ClsResult pc = new ClsResult();
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes((string)json));
            try
            {

                DataContractJsonSerializer desere =
                new DataContractJsonSerializer(pc.GetType());
                return (ClsResult)desere.ReadObject(ms);

            }
            finally
            {
                if (ms != null) ms.Dispose();
            }
        }
        
          public static ClsReqPara JsonToObject2(object json)
        {
            ClsReqPara pc = new ClsReqPara();
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes((string)json));
            try
            {

                DataContractJsonSerializer desere =
                new DataContractJsonSerializer(pc.GetType());
                return (ClsReqPara)desere.ReadObject(ms);

            }
            finally
            {
                if (ms != null) ms.Dispose();
            }
        }


        public static ClsResUpdatePara JsonToUpdateObject(object json)
        {
            ClsResUpdatePara pc = new ClsResUpdatePara();
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes((string)json));
            try
            {

                DataContractJsonSerializer desere =
                new DataContractJsonSerializer(pc.GetType());
                return (ClsResUpdatePara)desere.ReadObject(ms);

            }
            finally
            {
                if (ms != null) ms.Dispose();
            }
        }

        /// <summary>
        /// Same steps as JsonToObject, targeting ClsResFilePara; JSON members it does not declare
        /// are ignored.
        /// </summary>
        public static ClsResFilePara JsonToFileObject(object json)
        {
            ClsResFilePara pc = new ClsResFilePara();
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes((string)json));
            try
            {

                DataContractJsonSerializer desere =
                new DataContractJsonSerializer(pc.GetType());
                return (ClsResFilePara)desere.ReadObject(ms);

            }
            finally
            {
                if (ms != null) ms.Dispose();
            }
        }
    }
}
