/*
 * Shows a fixed-size, read-only dialog with one grid row per invoice volume. The constructor
 * builds the controls from the XML layout and obtains the grid, then stores the flags, then fills
 * the grid. The flags must be set before the fill, because ShowVolumes reads them to choose
 * between real values and asterisks. Any error during the fill is logged and passed to
 * ExceptionHandler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using log4net;
using Alritec.Framework.Plugin.Core.Util;
using Alritec.Fwkp.Fplygl.GeneralStructure;
using Alritec.Framework.Plugin.Core.Service;
using Alritec.Framework.Plugin.Core;

namespace Alritec.Fwkp.Fplygl.Form.WebApply
{
    public partial class WebApplyStatusDetail : Alritec.Framework.Plugin.Core.Controls.DockForm
    {
        /// <summary>
        /// Not created by the designer. LoadXml looks it up by name in the XML-loaded layout, so it
        /// is null until then.
        /// </summary>
        private Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid CustomgridViewShow;
        private log4net.ILog logger = LogUtil.GetLogger<WebApplyStatusDetail>();
        /// <summary>
        /// 是否网上申领已经确认收取
        /// </summary>
        private bool isConfirmedApply = false;
        private bool isJSAdmin = false;
        /// <summary>
        /// Compared with "税局" in ShowVolumes. If it is null, that comparison throws, and the
        /// general catch logs and reports the error.
        /// </summary>
        private string typeName = string.Empty;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WebApplyStatusDetail(List<WebApplySingleVolumeInfo> volumes, bool isConfirmedApply, string typeName,
            bool isJSAdmin)
        {
            // Must run first, because it creates the grid that ShowVolumes binds to.
            LoadXml();
            this.isConfirmedApply = isConfirmedApply;
            this.typeName = typeName;
            this.isJSAdmin = isJSAdmin;
            this.ShowVolumes(volumes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadXml()
        {
            this.InitializeComponent();
            this.CustomgridViewShow = this.xmlComponentLoader1.GetControlByName<Alritec.Framework.Plugin.Core.Controls.CustomStyleDataGrid>("CustomgridViewShow");
            this.InitCustomDataGrid();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitCustomDataGrid()
        {
            this.CustomgridViewShow.AllowUserToDeleteRows = false;
            // Fill spreads the four columns across the 428-pixel-wide form.
            this.CustomgridViewShow.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.CustomgridViewShow.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.CustomgridViewShow.ReadOnly = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowVolumes(List<WebApplySingleVolumeInfo> volumes)
        {
            try
            {
                DataTable dt = new DataTable();
                // Every column is typed as string, so a masked row of asterisks fits the same
                // schema as a row of real values.
                dt.Columns.Add("发票代码", typeof(string));
                dt.Columns.Add("起始号码", typeof(string));
                dt.Columns.Add("终止号码", typeof(string));
                dt.Columns.Add("卷数", typeof(string));
                // For example, an unconfirmed application whose typeName is "税局" still shows real
                // values, while an unconfirmed application of any other type shows asterisks.
                if (this.isConfirmedApply || this.typeName.Equals("税局"))
                {
                    foreach (WebApplySingleVolumeInfo webApplyVolume in volumes)
                    {
                        WebApplySingleVolumeInfo webApplySingleVolume = webApplyVolume;
                        DataRow dr = dt.NewRow();
                        dr["发票代码"] = webApplySingleVolume.typeCode;
                        dr["起始号码"] = webApplySingleVolume.startNum;
                        dr["终止号码"] = webApplySingleVolume.endNum;
                        dr["卷数"] = webApplySingleVolume.count;
                        dt.Rows.Add(dr);
                    }
                }                
                else
                {
                    foreach (WebApplySingleVolumeInfo webApplyVolume in volumes)
                    {
                        WebApplySingleVolumeInfo webApplySingleVolume = webApplyVolume;
                        DataRow dr = dt.NewRow();
                        // The masks have fixed widths of 12, 8, 8 and 5, whatever the real value
                        // is. The row count still matches the number of volumes.
                        dr["发票代码"] = new string('*', 12);
                        dr["起始号码"] = new string('*', 8);
                        dr["终止号码"] = new string('*', 8);
                        dr["卷数"] = new string('*', 5);
                        dt.Rows.Add(dr);
                    }
                }

                // An empty list binds a table that has headers but no rows.
                this.CustomgridViewShow.DataSource = dt;
            }
            catch (BaseException exception)
            {
                // BaseException is caught before Exception because it is more specific, but both
                // paths do the same thing.
                logger.Error(exception.Message);
                ExceptionHandler.HandleError(exception);
            }
            catch (Exception exception2)
            {
                logger.Error(exception2.Message);
                ExceptionHandler.HandleError(exception2);
            }
        }
    }
}
