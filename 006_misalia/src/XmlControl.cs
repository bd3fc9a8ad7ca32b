/*
 * Wraps an XmlDocument loaded once from a file and edits it in memory by XPath. Reads,
 * replacements, appends and removals all work on that same loaded document, and nothing reaches
 * disk until Save writes it back to the path given at construction. Each method finds its target
 * with SelectSingleNode, so only the first node a path matches is used. Close drops the document,
 * and after that no other member can be called.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using System.Data;
using System.Runtime.CompilerServices;

namespace misalia
{
    public class XmlControl
    {

        protected string strXmlFile;
        protected XmlDocument objXmlDoc;

        /// <summary>
        /// 初始化类的实例，打开XML文档 。
        /// 如果不成功，抛出异常。
        /// </summary>
        /// <param name="XmlFile">XML文档</param>

        [MethodImpl(MethodImplOptions.NoInlining)]
        public XmlControl(string XmlFile)
        {
            objXmlDoc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file refers
            // to.
            objXmlDoc.XmlResolver = null;
            try
            {
                objXmlDoc.Load(XmlFile);
            }
            catch (Exception ex)
            {
                throw ex; //抛出异常
            }
            strXmlFile = XmlFile;
        }

        /// <summary>
        /// 取XML节点元素集
        /// </summary>
        /// <param name="XmlPathNode"> XML文档节点</param>
        /// <returns>节点的内容集</returns>

        [MethodImpl(MethodImplOptions.NoInlining)] public DataView GetData(string XmlPathNode)
        {
            DataSet ds = new DataSet();
            // Only the selected node's markup is parsed into the DataSet; a path matching nothing
            // gives a null node and this line throws.
            StringReader sr = new StringReader(objXmlDoc.SelectSingleNode(XmlPathNode).OuterXml);
            ds.ReadXml(sr);
            // ReadXml infers tables from the markup: e.g. a node holding repeated
            // <item><name/><port/></item> children yields a table with columns name and port, one
            // row per item; if nothing tabular is inferred, there is no table 0 and indexing
            // throws.
            return ds.Tables[0].DefaultView;
        }

        /// <summary>
        /// 取XML文档节点信息
        /// </summary>
        /// <param name="XmlPathNode">文档节点</param>
        /// <param name="sElement">节点的子节点</param >
        /// <returns>返回节点内容</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetValue(string XmlPathNode, string sElement)
        {
            XmlNode objXmlNode;
            XmlElement objXmlElement;

            // An unmatched path gives an empty string; a null or empty sElement gives this node's
            // own trimmed text; otherwise sElement is selected relative to this node.
            objXmlNode = objXmlDoc.SelectSingleNode(XmlPathNode);
            if (objXmlNode != null)
            {
                if (sElement != null)
                {
                    if (sElement.Length > 0)
                    {
                        // The match is cast to XmlElement, so sElement must select an element
                        // rather than an attribute or text node.
                        objXmlElement = (XmlElement)objXmlNode.SelectSingleNode(sElement);
                        if (objXmlElement != null)
                        {
                            return objXmlElement.InnerText.Trim();
                        }
                        else
                        {
                            return "";
                        }
                    }
                }
                return objXmlNode.InnerText.Trim();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 替换XML文档节点信息
        /// </summary>
        /// <param name="XmlPathNode"> 文档节点</param>
        /// <param name="Content">替换的数据</param>

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Replace(string XmlPathNode, string Content)
        {
            // Setting InnerText replaces all children of the node with one text node; the path
            // must match or the call throws.
            objXmlDoc.SelectSingleNode(XmlPathNode).InnerText = Content;
        }

        /// <summary>
        /// 删除XML节点
        /// </summary>
        /// <param name="Node">节点</param>

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(string Node)
        {
            // The parent path is everything before the last slash, e.g. /config/app/port gives
            // /config/app; with no slash, LastIndexOf returns -1 and Substring throws.
            String strParendNode = Node.Substring(0, Node.LastIndexOf("/")); //取父节点
            // RemoveChild needs the second node to be a direct child of the first.
            objXmlDoc.SelectSingleNode(strParendNode).RemoveChild(objXmlDoc.SelectSingleNode(Node));
        }

        /// <summary>
        /// 在XML文件的指定节点插入子节点及其元素 。
        /// </summary>
        /// <param name="MainNode">XML文件节点</param>
        /// <param name="ChildNode">XML节点元素</param>
        /// <param name="Element">节点元素</param>
        /// <param name="Content">内容集合</param>

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InsertNode(string MainNode, string ChildNode, string Element, string Content)
        {
            XmlNode objMainNode;
            XmlElement objChildNode, objElement;

            objMainNode = objXmlDoc.SelectSingleNode(MainNode);
            // Builds MainNode/ChildNode/Element, e.g. /config, item, name and a append
            // <item><name>a</name></item> as the last child of /config.
            objChildNode = objXmlDoc.CreateElement(ChildNode);
            objMainNode.AppendChild(objChildNode);
            objElement = objXmlDoc.CreateElement(Element);
            objElement.InnerText = Content;
            objChildNode.AppendChild(objElement);
        }

        /// <summary>
        /// 在XML文件的指定节点指定元素的属性 。
        /// </summary>
        /// <param name="MainNode">XML主节点</param>
        /// <param name="Element">XML次节点</param>
        /// <param name="Attrib">属性</param>
        /// <param name="AttribContent">属性的值</param>
        /// <param name="Content">节点的内容</param>

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InsertElement(string MainNode, string Element, string Attrib, string AttribContent, string Content)
        {
            XmlNode objMainNode;
            XmlElement objElement;

            objMainNode = objXmlDoc.SelectSingleNode(MainNode);
            objElement = objXmlDoc.CreateElement(Element);
            objElement.SetAttribute(Attrib, AttribContent);
            objElement.InnerText = Content;
            // Appended last, so repeated calls add siblings and never replace an existing element
            // of that name.
            objMainNode.AppendChild(objElement);
        }

        /// <summary>
        /// 在XML文件的指定节点插入元素 。
        /// </summary>
        /// <param name="MainNode">XML主节点</param>
        /// <param name="Element">XML节点元素</param>
        /// <param name="Content">内容 <returns>无</returns></param>

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InsertElement(string MainNode, string Element, string Content)
        {
            XmlNode objMainNode;
            XmlElement objElement;

            objMainNode = objXmlDoc.SelectSingleNode(MainNode);
            objElement = objXmlDoc.CreateElement(Element);
            objElement.InnerText = Content;
            objMainNode.AppendChild(objElement);
        }

        /// <summary>
        /// 保存XML文档
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save()
        {
            try
            {
                // Writes the whole in-memory document over the original file; edits become
                // permanent only here.
                objXmlDoc.Save(strXmlFile);
            }
            catch(Exception ex)
            {
                throw ex;   //抛出异常
            }
        }

        /// <summary>
        /// 关闭XML文档
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            // Every other member dereferences this field, so the instance cannot be used after
            // Close.
            objXmlDoc = null;
        }
    }
}
