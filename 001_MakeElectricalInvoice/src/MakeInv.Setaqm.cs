/*
 * Copies one file, named by a node in an XML input message, into a working directory and reports
 * the outcome through the shared resultCode and resultMessage fields as well as the return value.
 * setaqm parses the message and takes the source path from the node. It picks the target directory
 * from the isInitialized flag, then checks in order that the source exists, that its extension
 * matches one resource text, and that the target is free. Only then does it copy.
 * TryInitializeCard creates the tax card object, reads its clock, and logs what it finds in a
 * registration file without failing on any check.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Registry;

namespace MakeElectricalInvoice
{
    public partial class MakeInv : IMakeInv
    {
        /// <summary>
        /// 将输入报文中指定的文件复制到目标目录
        /// </summary>
        /// <param name="input">输入项</param>
        /// <returns>返回码</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int setaqm(string input)
        {
            int result;
            try
            {
                // Every early exit below returns this value unchanged, so -1 means "not done", 0
                // means the copy ran and -99 means an exception was caught.
                this.resultCode = -1;
                // A null input throws here and lands in the outer catch, giving -99; an empty
                // string takes the else branch and returns -1.
                if (input.Length > 0)
                {
                    this.inputXml = input;
                    try
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        // With no resolver, loading the caller's XML does not fetch external
                        // resources.
                        xmlDocument.XmlResolver = null;
                        xmlDocument.LoadXml(this.inputXml);
                        // A missing node is not an error message case: the method returns -1
                        // without setting resultMessage.
                        XmlNode xmlNode = xmlDocument.SelectSingleNode(ResourceStrings.TextEntries.GetText(9082));
                        if (xmlNode == null)
                        {
                            result = this.resultCode;
                        }
                        else
                        {
                            string sourcePath = xmlNode.InnerText.Trim();
                            string targetDirectory;
                            // The target directory depends on isInitialized: either the current
                            // directory or a resource-named subfolder combined with the default
                            // setting.
                            if (isInitialized)
                            {
                                targetDirectory = (string)GetCurrentDirectory();
                            }
                            else
                            {
                                targetDirectory = (string)CombinePath(GetDefaultSetting(), ResourceStrings.TextEntries.GetText(1830));
                            }
                            this.logger.Info(ResourceStrings.TextEntries.GetText(9162) + sourcePath);
                            this.logger.Info(ResourceStrings.TextEntries.GetText(9196) + targetDirectory);
                            // The source must already exist as a file; otherwise resultMessage
                            // names the path and -1 is returned.
                            if (!File.Exists(sourcePath))
                            {
                                this.resultMessage = ResourceStrings.TextEntries.GetText(9648) + sourcePath + ResourceStrings.TextEntries.GetText(9328);
                                this.logger.Info(ResourceStrings.TextEntries.GetText(9686) + sourcePath + ResourceStrings.TextEntries.GetText(9328));
                                result = this.resultCode;
                            }
                            else
                            {
                                // The file name is everything after the last occurrence of
                                // resource text 9230; e.g. with that text at index 4 in an
                                // 11-character path, Substring(5, 6) takes the last 6 characters.
                                // If it never occurs, the index is -1 and the whole path becomes
                                // the name.
                                int separatorIndex = sourcePath.LastIndexOf(ResourceStrings.TextEntries.GetText(9230));
                                string fileName = sourcePath.Substring(separatorIndex + 1, sourcePath.Length - separatorIndex - 1);
                                sourcePath.Substring(sourcePath.LastIndexOf(ResourceStrings.TextEntries.GetText(9230)) + 1, Math.Max(0, sourcePath.LastIndexOf(ResourceStrings.TextEntries.GetText(6086)) - sourcePath.LastIndexOf(ResourceStrings.TextEntries.GetText(9230)) - 1));
                                // The extension is taken the same way after the last occurrence of
                                // text 6086; with none, the whole path is the extension and will
                                // fail the check below.
                                int extensionIndex = sourcePath.LastIndexOf(ResourceStrings.TextEntries.GetText(6086));
                                string extension = sourcePath.Substring(extensionIndex + 1, sourcePath.Length - extensionIndex - 1);
                                this.logger.Info(ResourceStrings.TextEntries.GetText(9236) + fileName);
                                // The comparison is against the upper-cased extension, so the
                                // match ignores case as long as resource text 9270 is itself upper
                                // case.
                                if (extension.ToUpper() != ResourceStrings.TextEntries.GetText(9270))
                                {
                                    this.resultMessage = ResourceStrings.TextEntries.GetText(9282) + fileName + ResourceStrings.TextEntries.GetText(9328);
                                    this.logger.Debug(ResourceStrings.TextEntries.GetText(9334) + fileName + ResourceStrings.TextEntries.GetText(9328));
                                    result = this.resultCode;
                                }
                                else
                                {
                                    // The target path is built from the directory, text 9230 and
                                    // the file name, so the copy keeps the source's file name.
                                    string targetPath = targetDirectory + ResourceStrings.TextEntries.GetText(9230) + fileName;
                                    // An existing target is refused up front, so an older file is
                                    // never replaced.
                                    if (File.Exists(targetPath))
                                    {
                                        this.resultMessage = ResourceStrings.TextEntries.GetText(9396) + targetPath + ResourceStrings.TextEntries.GetText(9328);
                                        this.logger.Info(ResourceStrings.TextEntries.GetText(9426) + targetPath + ResourceStrings.TextEntries.GetText(9328));
                                        result = this.resultCode;
                                    }
                                    else
                                    {
                                        // overwrite is false, so a file appearing between the
                                        // check and the copy makes Copy throw and the inner catch
                                        // returns -99.
                                        File.Copy(sourcePath, targetPath, false);
                                        if (File.Exists(targetPath))
                                        {
                                            this.resultMessage = ResourceStrings.TextEntries.GetText(9472) + targetPath + ResourceStrings.TextEntries.GetText(9328);
                                            this.logger.Info(ResourceStrings.TextEntries.GetText(9498) + targetPath + ResourceStrings.TextEntries.GetText(9328));
                                        }
                                        else
                                        {
                                            this.resultMessage = ResourceStrings.TextEntries.GetText(9540) + targetPath + ResourceStrings.TextEntries.GetText(9566);
                                            this.logger.Info(ResourceStrings.TextEntries.GetText(9606) + targetPath + ResourceStrings.TextEntries.GetText(9566));
                                        }
                                        // The code becomes 0 once Copy returns, whether or not the
                                        // follow-up existence check found the file; only
                                        // resultMessage differs between the two branches.
                                        this.resultCode = 0;
                                        result = this.resultCode;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parsing, file and copy exceptions inside the work block end here with
                        // -99 and the exception message.
                        this.resultCode = -99;
                        this.resultMessage = ResourceStrings.TextEntries.GetText(9740) + ex.Message;
                        this.logger.Error(ResourceStrings.TextEntries.GetText(9762) + ex.Message);
                        result = this.resultCode;
                    }
                }
                else
                {
                    this.resultMessage = ResourceStrings.TextEntries.GetText(9788);
                    this.logger.Info(ResourceStrings.TextEntries.GetText(9804));
                    result = this.resultCode;
                }
            }
            catch (Exception ex)
            {
                // Reached mainly when input itself is null, before the inner try starts.
                this.resultCode = -99;
                this.resultMessage = ResourceStrings.TextEntries.GetText(9740) + ex.Message;
                this.logger.Error(ResourceStrings.TextEntries.GetText(9762) + ex.Message);
                result = this.resultCode;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryInitializeCard()
        {
            TaxCardFactory.CardType = (CTaxCardType)7;
            this.taxCard = (TaxCard)CreateTaxCard();
            DateTime cardClock;
            this.taxCard.GetCardClock(out cardClock, 0);
            string currentDirectory = (string)GetCurrentDirectory();
            this.logger.Info(ResourceStrings.TextEntries.GetText(9836) + currentDirectory);
            // A null registration info and a failed IsCheckedOk both only log at debug level and
            // still return true.
            RegFileInfo regFileInfo = (RegFileInfo)GetRegFileInfo(ResourceStrings.TextEntries.GetText(9872));
            if (regFileInfo == null)
            {
                this.logger.Debug(ResourceStrings.TextEntries.GetText(9884));
                return true;
            }
            if (!IsCheckedOk(regFileInfo))
            {
                this.logger.Debug(ResourceStrings.TextEntries.GetText(9924));
                return true;
            }
            // The first six characters of the software ID are compared with a resource text; an ID
            // shorter than six characters throws, and nothing here catches it.
            string softwareId = new string(GetFileContent(regFileInfo).SoftwareID).Substring(0, 6);
            if (softwareId != ResourceStrings.TextEntries.GetText(9974))
            {
                this.logger.Debug(ResourceStrings.TextEntries.GetText(9990));
            }
            else
            {
                this.logger.Debug(ResourceStrings.TextEntries.GetText(10052) + softwareId);
            }
            // Every path that does not throw returns true, so callers cannot detect a mismatched
            // software ID from the return value.
            return true;
        }
    }
}
