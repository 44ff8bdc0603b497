/*
 * The station's camera list: each "<Cam>[Brand]ID</Cam>" entry of StaticDefine.getCameras. Add and
 * remove write the list back at once and refresh the Environment; 配置 opens the selected camera's
 * own dialog. Environment.showConfigWnd writes the old list back when the dialog is cancelled.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SysaLix.MultiLanguage;

namespace CameraMgr
{
    class frmCamMgrConfig : Form
    {
        /// <summary>
        /// text() looks up "frmCamMgrConfig." plus a key in this assembly's language table and
        /// falls back to the Chinese default when the key is missing.
        /// </summary>
        private static LanguageManager languageManager =
            MultiLanguageManager.GetInstance(Assembly.GetExecutingAssembly().GetName().Name);

        /// <summary>
        /// The station ID is used both to read and write the camera list and to pick the
        /// Environment instance that save and 配置 act on.
        /// </summary>
        private readonly string m_strID;
        internal readonly ListBox lbCameras = new ListBox();
        internal readonly ComboBox cmbBrand = new ComboBox();
        internal readonly TextBox txtID = new TextBox();
        internal readonly Button btnAdd = new Button();
        internal readonly Button btnRemove = new Button();
        internal readonly Button btnConfig = new Button();

        public frmCamMgrConfig(string strID, bool canConfigCameraSetting)
        {
            m_strID = strID;
            Text = text("Title", "相机配置");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(360, 300);

            lbCameras.SetBounds(10, 10, 230, 240);
            cmbBrand.SetBounds(10, 265, 110, 24);
            cmbBrand.DropDownStyle = ComboBoxStyle.DropDownList;
            // Each item is a caller's Brand string, and the selected one becomes the bracketed
            // prefix of a new entry. Index 0, the LocalFile brand, is preselected.
            cmbBrand.Items.AddRange(new object[] {
                LocalFileCameraCaller.CameraCaller.Brand, VirtualCamCaller.CameraCaller.Brand,
                DahuaCameraCaller.CameraCaller.Brand, HikVisionCameraCaller.CameraCaller.Brand,
                BaslerCameraCaller.CameraCaller.Brand, PointGrayCaller.CameraCaller.Brand,
                SpinnakerCaller.CameraCaller.Brand, SysaLix.Do3ThinkCaller.CameraCaller.Brand,
                SysaLix.MindVisionCaller.CameraCaller.Brand });
            cmbBrand.SelectedIndex = 0;
            txtID.SetBounds(130, 265, 110, 24);
            addButton(btnAdd, text("Add", "添加"), 10, btnAdd_Click);
            addButton(btnRemove, text("Remove", "删除"), 45, btnRemove_Click);
            addButton(btnConfig, text("Config", "配置"), 80, btnConfig_Click);
            // Only 配置 depends on canConfigCameraSetting; adding and removing cameras stay enabled.
            btnConfig.Enabled = canConfigCameraSetting;
            // OK and Cancel have no click handlers and just close with their DialogResult. Add and
            // remove have already saved, so OK writes nothing more.
            Button btnOK = addButton(new Button(), text("OK", "确定"), 190, null);
            btnOK.DialogResult = DialogResult.OK;
            Button btnCancel = addButton(new Button(), text("Cancel", "取消"), 225, null);
            btnCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lbCameras, cmbBrand, txtID });

            // The lazy pattern makes each <Cam>…</Cam> pair a separate entry, shown exactly as
            // stored, e.g. "<Cam>[X]A</Cam>" lists "[X]A". An entry whose text spans a line break
            // is not matched, because '.' stops at newlines.
            foreach (Match pcMatch in Regex.Matches(StaticDefine.Instance.getCameras(m_strID), "<Cam>(.*?)</Cam>"))
            {
                lbCameras.Items.Add(pcMatch.Groups[1].Value);
            }
        }

        private static string text(string strKey, string strDefault)
        {
            return languageManager.GetValueOrDefault("frmCamMgrConfig." + strKey, strDefault);
        }

        private Button addButton(Button pcButton, string strText, int nTop, EventHandler fnClick)
        {
            pcButton.Text = strText;
            pcButton.SetBounds(255, nTop, 95, 28);
            if (fnClick != null)
            {
                pcButton.Click += fnClick;
            }
            Controls.Add(pcButton);
            return pcButton;
        }

        /// <summary>
        /// Entries are joined with CRLF and no trailing break, e.g. items "[X]A" and "[Y]B" give
        /// "&lt;Cam&gt;[X]A&lt;/Cam&gt;\r\n&lt;Cam&gt;[Y]B&lt;/Cam&gt;". The Environment is
        /// refreshed at once so that it follows the new list.
        /// </summary>
        private void save()
        {
            string strCams = "";
            foreach (string strCam in lbCameras.Items)
            {
                strCams += (strCams.Length > 0 ? "\r\n" : "") + "<Cam>" + strCam + "</Cam>";
            }
            StaticDefine.Instance.setCameras(m_strID, strCams);
            Environment.getInstance(m_strID).refresh();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // The ID is trimmed and only an empty result is rejected. An ID already in the list is
            // added again as another entry.
            string strCamID = txtID.Text.Trim();
            if (strCamID.Length == 0)
            {
                MessageBox.Show(this, text("ErrNoID", "相机ID未指定或ID不存在"));
                return;
            }
            lbCameras.Items.Add("[" + cmbBrand.SelectedItem + "]" + strCamID);
            // The new entry is selected so that 删除 or 配置 acts on it next.
            lbCameras.SelectedIndex = lbCameras.Items.Count - 1;
            save();
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            // With nothing selected the index is -1, so nothing is removed or saved.
            if (lbCameras.SelectedIndex >= 0)
            {
                lbCameras.Items.RemoveAt(lbCameras.SelectedIndex);
                save();
            }
        }

        private void btnConfig_Click(object sender, EventArgs e)
        {
            if (lbCameras.SelectedItem != null)
            {
                // The whole entry text, brand prefix included, is passed on.
                Environment.getInstance(m_strID).configCamera((string)lbCameras.SelectedItem);
            }
        }
    }
}
