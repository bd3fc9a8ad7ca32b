/*
 * Reads and writes single settings through one XmlControl, which is opened lazily from a stored
 * file path. Setting XmlPath checks that the file exists and opens it at once. CloseXml clears the
 * control, and the get and set methods reopen it from the stored path when they next run. Reads
 * turn every failure into an empty string; writes let failures propagate and save the whole file
 * on each change.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Runtime.CompilerServices;

namespace misalia
{
    /// <summary>
    /// 为处理XML文档提供适配
    /// </summary>

    internal class XmlControlAdaptor
    {
        #region Property

        /// <summary>
        /// 得到或者设置XML文档内存引用 
        /// </summary>
        private object xmlControl;
        /// <summary>
        /// Set-only: a caller can supply an already opened XmlControl, which then serves later
        /// reads and writes whatever XmlPath holds.
        /// </summary>
        public XmlControl SetXmlControl
        {
            [MethodImpl(MethodImplOptions.NoInlining)] set
            {
                xmlControl = value;
            }
        }

        /// <summary>
        /// 得到或者设置XML的的路径
        /// </summary>
        private object xmlPath;

        public string XmlPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (string)xmlPath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // A missing file throws FieldAccessException and leaves the previous path and
                // control as they were.
                if (File.Exists(value))
                {
                    xmlPath = value;
                    // The old control is dropped so the block below always reopens, even when the
                    // same path is assigned again.
                    xmlControl = null;
                }
                else
                {
                    throw new FieldAccessException(value + "\r\n配置文件不存在");
                }

                if (xmlControl == null)
                {
                    try
                    {
                        // The path is already stored here, so if loading fails the control stays
                        // null and later reads and writes retry the load.
                        xmlControl = new XmlControl((String)xmlPath);
                    }
                    catch (Exception)
                    {
                        // 创建XML文档时出错
                        throw new FieldAccessException("创建XML文档时出错");
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// 取XML文档节点的值
        /// </summary>
        /// <param name="XmlPathNode">节点文档的路径</param>
        /// <param name="sElement">属性</param>
        /// <returns>返回XML文档节点的值</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetElementValue(string XmlPathNode, string sElement)
        {
            // Every exception here, the argument checks included, ends in the catch, so an empty
            // result cannot tell a missing node from a failure.
            try
            {
                if (XmlPathNode != null)
                {
                    if (XmlPathNode.Length > 0)
                    {
                        if (xmlControl == null)
                        {
                            if (xmlPath == null || ((string)xmlPath).Length == 0)
                            {
                                throw new ArgumentException("XML文档路径每能空");
                            }
                            // After CloseXml, or before any control exists, the file is loaded
                            // from xmlPath on first use.
                            xmlControl = new XmlControl((string)xmlPath);
                        }
                        if (xmlControl != null)
                        {
                            return ((XmlControl)xmlControl).GetValue(XmlPathNode, sElement);
                        }
                        else
                        {
                            throw new Exception("请先初始化XML");
                        }
                    }
                }
                throw new ArgumentException("节点位置不能为空");
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 修改XML文档节点的值
        /// </summary>
        /// <param name="XmlPathNode"> XML节点文档的路径</param>
        /// <param name="value">需要修改的数据</param>
        /// <returns>返回</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string SetElementValue(string XmlPathNode, string value)
        {
            if (XmlPathNode == null || XmlPathNode.Length == 0)
            {
                throw new ArgumentException("XML文档路径每能空");
            }

            if (xmlControl == null)
            {
                if (xmlPath == null || ((string)xmlPath).Length == 0)
                {
                    throw new ArgumentException("XML文档路径每能空");
                }
                xmlControl = new XmlControl((string)xmlPath);
            }

            if (xmlControl == null)
            {
                throw new Exception("请先初始化XML");
            }

            ((XmlControl)xmlControl).Replace(XmlPathNode, value);
            ((XmlControl)xmlControl).Save();

            // Replace and Save have already rewritten the file; the value is read back with no
            // sub-element, so it comes back trimmed, e.g. writing " 5 " returns "5".
            return GetElementValue(XmlPathNode, null);  //返回值
        }

        /// <summary>
        /// 关闭XML文档
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseXml()
        {
            // Afterwards the next get or set reopens the document from the stored path.
            if (xmlControl != null)
            {
                ((XmlControl)xmlControl).Close();
            }
            xmlControl = null;
        }

        /// <summary>
        /// 实例化XML文档适配
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public XmlControlAdaptor()
        {
            // With an empty path, the lazy open throws ArgumentException until XmlPath is set;
            // reads turn that into an empty string, and writes pass it on.
            xmlPath = "";
        }
    }
}
