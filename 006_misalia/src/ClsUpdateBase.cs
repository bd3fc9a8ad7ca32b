/*
 * Holds the paging and record fields shared by update records, all kept as strings so they
 * serialize into JSON members with the same names as the fields. Subclasses add their own members
 * on top, and the constructor blanks every field to an empty string.
 */
using System.Runtime.Serialization;


namespace misalia
{
    /// <summary>
    /// 因为需要JSON序列化，必须用DataContract和DataMember特性
    /// 前台界面如果设置成员变量，那么个数必须和这里的保持一致
    /// 成员变量的名称必须和这里的保持一致
    /// 成员变量的类型可以和这里定义不同，但这里会默认进行一次转换
    /// </summary>
    [DataContract]
    class ClsUpdateBase
    {
        /// <summary>
        /// DataMember sits on the fields rather than the properties, so the JSON member names are
        /// the field names (pageSize, not PageSize), and renaming a field changes what is sent and
        /// read.
        /// </summary>
        [DataMember]
        protected string pageSize;

        [DataMember]
        protected string rowEnd;

        [DataMember]
        protected string rowStart;

        [DataMember]
        protected string pageNo;

        [DataMember]
        protected string rowIndex;

        [DataMember]
        protected string id;

        [DataMember]
        protected string dqbbh;

        [DataMember]
        protected string total;

        public string PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }
        public string RowEnd
        {
            get { return rowEnd; }

            set { rowEnd = value; }
        }

        public string RowStart
        {
            get { return rowStart; }

            set { rowStart = value; }
        }

        public string PageNo
        {
            get { return pageNo; }

            set { pageNo = value; }
        }

        public string RowIndex
        {
            get { return rowIndex; }

            set { rowIndex = value; }
        }

        public string Id
        {
            get { return id; }

            set { id = value; }
        }

        public string Dqbbh
        {
            get { return dqbbh; }

            set { dqbbh = value; }
        }

        public string Total
        {
            get { return total; }

            set { total = value; }
        }

        /// <summary>
        /// Blanking the fields makes a freshly built object send "" rather than null for each
        /// member; deserialized objects skip this constructor, so members missing from the JSON
        /// stay null.
        /// </summary>
        public ClsUpdateBase()
        {
            //这里可以设置一些初始化的值，比如用mac地址进行设置等
            //需要强调一点的是，如果这里设置的不是""而是实际值的话，那么这个可以从前台传到后台
            //界面上设置文本框的值，后台就会接收到这个值
            //这样可以有效的控制前台和后台的适应性

            pageSize = "";
            pageNo = "";
            rowStart = "";
            rowEnd = "";
            rowIndex = "";
            id = "";
            dqbbh = "";
            total = "";
        }
    }


}
