/*
 * Carries an update-check reply for DataContract serialization: a code, a nested ClsUpdateData
 * payload and a message, held in private data-member fields behind properties.
 */
using System.Runtime.Serialization;

namespace misalia
{
    [DataContract]
    class ClsUpdateResult
    {
        [DataMember]
        private string code;

        [DataMember]
        private ClsUpdateData data;

        [DataMember]
        private string message;


        public string Code { get => code; set => code = value; }
        internal ClsUpdateData Data { get => data; set => data = value; }
        public string Message { get => message; set => message = value; }

        /// <summary>
        /// Code and message start empty rather than null, while data stays null until it is set.
        /// </summary>
        public ClsUpdateResult()
        {
            code = "";
            message = "";
        }
    }
}
