/*
 * Holds six string settings for content encoding, encryption and compression, serialized through
 * DataContract. The private fields, not the properties, carry the DataMember marks, so on the wire
 * each value takes the field's name, such as isEncryt.
 */
using System.Runtime.Serialization;

namespace misalia
{
    [DataContract]
    class ContentControl
    {
        [DataMember]
        private string code;
        [DataMember]
        private string encrypt;
        [DataMember]
        private string isCode;
        [DataMember]
        private string isEncryt;
        [DataMember]
        private string isZip;
        [DataMember]
        private string zip;

        public string Code { get => code; set => code = value; }
        public string Encrypt { get => encrypt; set => encrypt = value; }
        public string IsCode { get => isCode; set => isCode = value; }
        public string IsEncryt { get => isEncryt; set => isEncryt = value; }
        public string IsZip { get => isZip; set => isZip = value; }
        public string Zip { get => zip; set => zip = value; }

        /// <summary>
        /// Every field starts as an empty string, so a fresh instance serializes with empty values
        /// instead of nulls and callers can read any property without a null check.
        /// </summary>
        public ContentControl()
        {
            code = "";
            encrypt = "";
            isCode = "";
            isEncryt = "";
            isZip = "";
            zip = "";
        }
    }
}
