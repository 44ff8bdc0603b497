/*
 * A modal dialog edits a LocalFileCam's parameters. The constructor copies the current file list,
 * pixel format and flags into the controls. Only OK copies them back into the camera's Params and
 * returns DialogResult.OK, which tells showConfigWindow to save them to the settings file. Cancel
 * closes without touching the parameters.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace LocalFileCameraCaller
{
    partial class frmConfig : Form
    {
        private LocalFileCam m_pcCamera;
        private Thread m_pcThread;
        private bool m_bExit;
        private bool m_bExited;
        private bool m_bIgnorePixfmtChange;
        private bool m_bIgnoreWBChange;
        private bool m_bIgnoreGammaChange;
        private bool m_bIgnoreTriggerChange;

        public frmConfig(LocalFileCam pcCamera)
        {
            this.InitializeComponent();
            this.m_pcCamera = pcCamera;
            foreach (string strFile in m_pcCamera.Params.m_astrBmps)
            {
                lbFiles.Items.Add(strFile);
            }
            // Combo index 0 stands for 8-bit grey and index 1 for 24-bit colour, matching the item
            // order Gray then DIB.
            if (m_pcCamera.Params.m_bGrayOrDIB)
            {
                cmbPixFmt.SelectedIndex = 0;
            }
            else
            {
                cmbPixFmt.SelectedIndex = 1;
            }
            chkLoop.Checked = m_pcCamera.Params.m_bLoop;
            chkTrigger.Checked = m_pcCamera.Params.m_bTrigger;
        }

        private string[] m_astrWBSelector = new string[] { "", "", "" };


        private void frmConfig_Load(object sender, EventArgs e)
        {

        }

        private void frmConfig_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            ArrayList list = new ArrayList();
            foreach (string item in lbFiles.Items)
            {
                list.Add(item);
            }
            // The file list is replaced wholesale, in the list box's display order, which becomes
            // the playback order.
            m_pcCamera.Params.m_astrBmps = new string[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                m_pcCamera.Params.m_astrBmps[i] = (string)list[i];
            }
            // Any index other than 0, including no selection, chooses 24-bit colour.
            if (cmbPixFmt.SelectedIndex == 0)
            {
                m_pcCamera.Params.m_bGrayOrDIB = true;
            }
            else
            {
                m_pcCamera.Params.m_bGrayOrDIB = false;
            }
            m_pcCamera.Params.m_bLoop = chkLoop.Checked;
            m_pcCamera.Params.m_bTrigger = chkTrigger.Checked;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnAddFile_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                foreach (string strFile in openFileDialog.FileNames)
                {
                    // Paths already listed are skipped by exact string comparison, so the same
                    // spelling is never listed twice.
                    if (!lbFiles.Items.Contains(strFile))
                    {
                        lbFiles.Items.Add(strFile);
                    }
                }
            }
        }

        private void btnDelFile_Click(object sender, EventArgs e)
        {
            // Selected items are copied first because removing them while enumerating
            // SelectedItems would change that collection during the loop.
            ArrayList list = new ArrayList();
            foreach (string item in lbFiles.SelectedItems)
            {
                list.Add(item);
            }
            foreach (string str in list)
            {
                lbFiles.Items.Remove(str);
            }
        }
    }
}
