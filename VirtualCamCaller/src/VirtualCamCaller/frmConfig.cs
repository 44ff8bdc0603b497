/*
 * The virtual camera's own dialog: image server address and port, gray or colour frames and the
 * two flips. OK writes the values into the camera's Params; showConfigWindow then saves them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VirtualCamCaller
{
    /// <summary>
    /// Lays out the whole dialog in code and loads each control from the camera's Params when the
    /// form is constructed. btnOK_Click copies the values back, and because the OK button also
    /// carries DialogResult.OK, the form closes once that handler has run. Cancel closes the form
    /// without touching Params.
    /// </summary>
    class frmConfig : Form
    {
        private readonly VirtualCam m_pcCamera;
        private readonly TextBox txtIP = new TextBox();
        private readonly NumericUpDown numPort = new NumericUpDown();
        private readonly ComboBox cmbPixFmt = new ComboBox();
        private readonly CheckBox chkHerFlip = new CheckBox();
        private readonly CheckBox chkVerFlip = new CheckBox();

        public frmConfig(VirtualCam pcCamera)
        {
            m_pcCamera = pcCamera;
            Text = "虚拟相机设置";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(260, 210);
            numPort.Maximum = ushort.MaxValue;
            cmbPixFmt.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbPixFmt.Items.AddRange(new object[] { "Gray", "DIB" });
            chkHerFlip.Text = "水平翻转";
            chkVerFlip.Text = "垂直翻转";
            addRow("IP", txtIP, 10);
            addRow("端口", numPort, 40);
            addRow("格式", cmbPixFmt, 70);
            addRow("", chkHerFlip, 100);
            addRow("", chkVerFlip, 130);
            Button btnOK = new Button { Text = "确定", Location = new Point(90, 170), DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "取消", Location = new Point(175, 170), DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            txtIP.Text = m_pcCamera.Params.m_strIP;
            numPort.Value = m_pcCamera.Params.m_nPort;
            // Index 0 ("Gray") stands for m_bGrayOrDIB true and index 1 ("DIB") for false.
            // btnOK_Click maps it back the same way.
            cmbPixFmt.SelectedIndex = m_pcCamera.Params.m_bGrayOrDIB ? 0 : 1;
            chkHerFlip.Checked = m_pcCamera.Params.m_bHerFlip;
            chkVerFlip.Checked = m_pcCamera.Params.m_bVerFlip;
        }

        /// <summary>
        /// Every control sits at x 80 and is 165 wide. The label goes 3 pixels lower so its text
        /// lines up with the control. An empty label adds nothing, which puts the flip check boxes
        /// in the control column with no caption beside them.
        /// </summary>
        private void addRow(string strLabel, Control pcControl, int nTop)
        {
            if (strLabel.Length > 0)
            {
                Controls.Add(new Label { Text = strLabel, Location = new Point(10, nTop + 3), AutoSize = true });
            }
            pcControl.Location = new Point(80, nTop);
            pcControl.Width = 165;
            Controls.Add(pcControl);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The address is only trimmed and is not checked as an IP.
            m_pcCamera.Params.m_strIP = txtIP.Text.Trim();
            m_pcCamera.Params.m_nPort = (ushort)numPort.Value;
            m_pcCamera.Params.m_bGrayOrDIB = cmbPixFmt.SelectedIndex == 0;
            m_pcCamera.Params.m_bHerFlip = chkHerFlip.Checked;
            m_pcCamera.Params.m_bVerFlip = chkVerFlip.Checked;
        }
    }
}
