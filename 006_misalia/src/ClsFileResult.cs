/*
 * Wraps a service reply as a code, a message and a list of file records.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace misalia
{
    [DataContract]
    class ClsFileResult
    {
        [DataMember]
        private string code;

        [DataMember]
        private List<ClsFileData> data;

        [DataMember]
        private string message;

        public string Code
        {
            get { return code; }

            set { code = value; }
        }

        internal List<ClsFileData> Data
        {
            get { return data; }

            set { data = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public ClsFileResult()
        {
            code = "";
           
            // An empty list lets built results take records at once; parsed replies skip this
            // constructor, so a missing data member stays null.
            data = new List<ClsFileData>();
            message = "";
        }
    }
}
