/*
 * The vendor cameras' settings dialog (each brand's frmConfig derives from it): one row for each
 * public field of the camera's CameraParams (exposure, gain, gamma, white balance, trigger and its
 * source and delay, pixel format, flips, ROI, ...). Flags are check boxes; the pixel format,
 * trigger source and white balance mode offer what the camera supports; numbers, lists ("1,1,1")
 * and the ROI ("x,y,w,h") are typed. OK writes every row back into the parameters, lets the
 * camera apply them and closes with DialogResult.OK; Cancel leaves the parameters alone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CameraParamsForm
{
    public class ParamsForm : Form
    {
        /// <summary>
        /// The parameters are held as a plain object and read by reflection, so any class with
        /// public instance fields can be edited here.
        /// </summary>
        private readonly object m_pcParams;
        private readonly Action m_fnApply;
        /// <summary>
        /// Links each field to its input control, which btnOK_Click reads back.
        /// </summary>
        private readonly Dictionary<FieldInfo, Control> m_mapRows = new Dictionary<FieldInfo, Control>();

        public ParamsForm(string strTitle, object pcParams, string[] astrFormats, string[] astrTriggerSources,
            string[] astrWhiteBalanceModes, Action fnApply)
        {
            m_pcParams = pcParams;
            m_fnApply = fnApply;
            Text = strTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            int nTop = 10;
            // One row is built per public instance field, in the order GetFields returns them.
            // Each row sits 30 px below the previous one.
            foreach (FieldInfo pcField in pcParams.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object objValue = pcField.GetValue(pcParams);
                Control pcRow;
                if (pcField.FieldType == typeof(bool))
                {
                    pcRow = new CheckBox { Checked = (bool)objValue };
                }
                else if (pcField.FieldType == typeof(string))
                {
                    // The choice list is picked by a substring of the field name.
                    // m_strWhiteBalanceAuto gets the white balance modes; m_afWhiteBalance is a
                    // float[] and gets a text box instead. Any other string field gets an empty
                    // list.
                    string[] astrChoices = pcField.Name.Contains("PixFmt") ? astrFormats
                        : pcField.Name.Contains("TriggerSource") ? astrTriggerSources
                        : pcField.Name.Contains("WhiteBalance") ? astrWhiteBalanceModes : new string[0];
                    ComboBox pcCombo = new ComboBox();
                    // A null list from the camera becomes empty. The combo keeps its default
                    // editable style, so any text can still be typed.
                    pcCombo.Items.AddRange(astrChoices ?? new string[0]);
                    pcCombo.Text = (string)objValue;
                    pcRow = pcCombo;
                }
                else
                {
                    pcRow = new TextBox { Text = format(objValue) };
                }
                Controls.Add(new Label { Text = pcField.Name, Location = new Point(10, nTop + 3), AutoSize = true });
                pcRow.Location = new Point(170, nTop);
                pcRow.Width = 180;
                Controls.Add(pcRow);
                m_mapRows.Add(pcField, pcRow);
                nTop += 30;
            }
            // OK has no DialogResult of its own, so the dialog stays open until btnOK_Click
            // succeeds. Cancel closes the dialog and leaves the fields untouched.
            Button btnOK = new Button { Text = "确定", Location = new Point(190, nTop + 10) };
            Button btnCancel = new Button { Text = "取消", Location = new Point(275, nTop + 10), DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            // The height fits the rows plus the buttons. For example, 12 rows end at nTop = 10 +
            // 360 = 370, which gives a client height of 420.
            ClientSize = new Size(370, nTop + 50);
        }

        /// <summary>
        /// A Rectangle becomes "x,y,w,h" and a float[] becomes comma-joined invariant numbers.
        /// Anything else uses its invariant-culture string.
        /// </summary>
        private static string format(object objValue)
        {
            if (objValue is Rectangle rt)
            {
                return string.Format("{0},{1},{2},{3}", rt.X, rt.Y, rt.Width, rt.Height);
            }
            if (objValue is float[] af)
            {
                return string.Join(",", af.Select(f => f.ToString(CultureInfo.InvariantCulture)));
            }
            return Convert.ToString(objValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Every comma-separated part must parse as a float, even for a scalar field. A Rectangle
        /// takes the first four values, truncated, so "1.7,0,640,480" gives X = 1; fewer than four
        /// parts throws. A float[] keeps however many values were typed. For other types the
        /// trimmed text is converted, so "10000.5" for an int field passes the float step but
        /// throws in ChangeType.
        /// </summary>
        private static object parse(Type pcType, string strText)
        {
            float[] af = strText.Split(',').Select(s => float.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
            if (pcType == typeof(Rectangle))
            {
                return new Rectangle((int)af[0], (int)af[1], (int)af[2], (int)af[3]);
            }
            if (pcType == typeof(float[]))
            {
                return af;
            }
            return Convert.ChangeType(strText.Trim(), pcType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// All rows are parsed before any field is written, so one bad row shows "name: text ?" and
        /// leaves the parameters unchanged. Only after every field is set does the apply callback
        /// push them to the camera.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            Dictionary<FieldInfo, object> mapValues = new Dictionary<FieldInfo, object>();
            foreach (KeyValuePair<FieldInfo, Control> pcRow in m_mapRows)
            {
                try
                {
                    // The combo text is stored as typed, without being checked against the offered
                    // choices.
                    mapValues[pcRow.Key] = pcRow.Value is CheckBox chk ? chk.Checked
                        : pcRow.Value is ComboBox cmb ? cmb.Text : parse(pcRow.Key.FieldType, pcRow.Value.Text);
                }
                catch (Exception)
                {
                    MessageBox.Show(this, pcRow.Key.Name + ": " + pcRow.Value.Text + " ?");
                    return;
                }
            }
            foreach (KeyValuePair<FieldInfo, object> pcValue in mapValues)
            {
                pcValue.Key.SetValue(m_pcParams, pcValue.Value);
            }
            m_fnApply();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
