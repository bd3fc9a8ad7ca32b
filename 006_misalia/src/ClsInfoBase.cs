/*
 * Pairs an EnvelopInfo with a ContentControl as one serializable object that subclasses can fill.
 */
using System.Runtime.Serialization;

namespace misalia
{
    [DataContract]
    partial class ClsInfoBase
    {
        [DataMember]
        protected EnvelopInfo envelopInfo;

        [DataMember]
        protected ContentControl contentControl;

        internal EnvelopInfo EnvelopInfo
        {
            get { return envelopInfo; }

            set { envelopInfo = value; }
        }
        internal ContentControl ContentControl
        {
            get { return contentControl; }

            set { contentControl = value; }
        }

        public ClsInfoBase()
        {
            // All setup goes through InitData, which runs only when the object is built in code,
            // not when JSON is read.
            InitData();
        }

        /// <summary>
        /// 初始化报文头和控制信息
        /// </summary>
        private void InitData()
        {
            envelopInfo = new EnvelopInfo();
            contentControl = new ContentControl();
        }
    }
}
