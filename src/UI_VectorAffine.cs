/*
 * Edits one VectorAffine step at a time. Bind points the form at a step and fills the controls,
 * and the event handlers write each user edit back into that step's fields. Eight link boxes each
 * hold a number or a link name for the reference, target and input point. A combo box picks the
 * transform mode, two radio buttons pick single point or point list, and a hidden panel holds the
 * point-list link. One shared instance serves every step, so running steps also write into it; the
 * text handler uses Modified to tell those writes from user edits.
 */
using Kintai.VisionCore;
using System;
using System.Drawing;
using System.Windows.Forms;
using VisionCore.Component;

namespace ZenviNo
{
    /// <summary>
    /// 仿射变换设置窗体: edits the settings of the VectorAffine step it is bound to, and shows what
    /// the steps write into it on each run.
    /// </summary>
    public class UI_VectorAffine : Form
    {
        private static UI_VectorAffine instance;
        /// <summary>
        /// Made on first use, so it exists whenever a step runs, also when it was never shown.
        /// </summary>
        public static UI_VectorAffine Instance
        {
            get
            {
                // Made again once the form is disposed, as closing a form opened with Show does,
                // so a step never writes into a dead form.
                if (instance == null || instance.IsDisposed)
                    instance = new UI_VectorAffine();
                return instance;
            }
        }

        #region  控件
        internal LinkControl linkControls2, linkControls3, linkControls4, linkControls5, linkControls6;
        internal LinkControl linkControls7, linkControls8, linkControls9, linkControls10;
        internal ComboBox cComboBox1;
        internal RadioButton cRadioBox1, cRadioBox2;
        internal Panel panel7;
        internal CTextBox cTextBox1, cTextBox2;
        #endregion
        /// <summary>
        /// The step the handlers write into; it stays null until Bind, and the handlers do nothing
        /// until then.
        /// </summary>
        private VectorAffine vectorAffine;

        public UI_VectorAffine()
        {
            Text = "仿射变换";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(330, 415);
            // Rows sit 28 pixels apart; each AddLink call puts a label and a LinkControl at the
            // given y.
            linkControls2 = AddLink(this, "参考点X", 12, DataType.double_y);
            linkControls3 = AddLink(this, "参考点Y", 40, DataType.double_y);
            linkControls4 = AddLink(this, "参考角度", 68, DataType.double_y);
            linkControls5 = AddLink(this, "目标点X", 96, DataType.double_y);
            linkControls6 = AddLink(this, "目标点Y", 124, DataType.double_y);
            linkControls7 = AddLink(this, "目标角度", 152, DataType.double_y);
            linkControls8 = AddLink(this, "输入点X", 180, DataType.double_y);
            linkControls9 = AddLink(this, "输入点Y", 208, DataType.double_y);
            cComboBox1 = AddRow(this, "变换方式", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 236);
            // Item order must match the VetorAffrinetype values, since the handler casts
            // SelectedIndex; the form test expects index 1 to give PointAtoPointA.
            cComboBox1.Items.AddRange(new object[] { "点到点", "点角度到点角度", "中心点" });
            cComboBox1.SelectedIndex = 0;
            cComboBox1.SelectedIndexChanged += cComboBox1_SelectedIndexChanged;
            // Both radio buttons have the form as parent, so Windows Forms keeps only one checked;
            // cRadioBox1 is narrowed to 90 so cRadioBox2 fits beside it at x 210.
            cRadioBox1 = AddRow(this, "输入方式", new RadioButton { Text = "单点", Checked = true }, 264);
            cRadioBox2 = new RadioButton { Text = "点集合", Location = new Point(210, 264) };
            cRadioBox1.Width = 90;
            Controls.Add(cRadioBox2);
            cRadioBox1.CheckedChanged += cRadioBox_CheckedChanged;
            cRadioBox2.CheckedChanged += cRadioBox_CheckedChanged;
            // Holds the point-list link and is shown only while 点集合 is checked.
            panel7 = new Panel { Location = new Point(0, 292), Size = new Size(330, 28), Visible = false };
            Controls.Add(panel7);
            linkControls10 = AddLink(panel7, "点集合", 0, DataType.List);
            cTextBox1 = AddRow(this, "输出Row", new CTextBox { ReadOnly = true }, 320);
            cTextBox2 = AddRow(this, "输出Col", new CTextBox { ReadOnly = true }, 348);
            Button button1 = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(110, 380) };
            Controls.Add(button1);
            // Enter or a click on the button ends a ShowDialog call with DialogResult.OK.
            AcceptButton = button1;
        }

        /// <summary>
        /// Puts the label 3 pixels below y at x 12 and the control at x 110, 200 wide, and returns
        /// the control with the type it was passed as.
        /// </summary>
        private static T AddRow<T>(Control parent, string label, T control, int y) where T : Control
        {
            parent.Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
            control.Location = new Point(110, y);
            control.Width = 200;
            parent.Controls.Add(control);
            return control;
        }

        private LinkControl AddLink(Control parent, string label, int y, DataType dataType)
        {
            // All ten link controls share one TextChanged handler, which tells them apart by
            // reference.
            LinkControl linkControl = AddRow(parent, label, new LinkControl { DataType = dataType }, y);
            linkControl.TextChanged += linkControls_TextChanged;
            return linkControl;
        }

        /// <summary>
        /// 打开窗体时绑定模块: shows the step's values, then its links, mode and input choice.
        /// </summary>
        public void Bind(VectorAffine vectorAffine)
        {
            this.vectorAffine = vectorAffine;
            LinkControl[] controls = { linkControls2, linkControls3, linkControls4, linkControls5, linkControls6, linkControls7, linkControls8, linkControls9 };
            double[] values = { vectorAffine.pointx, vectorAffine.pointy, vectorAffine.pointangle, vectorAffine.pointtx, vectorAffine.pointty, vectorAffine.pointtangle, vectorAffine.intputpointx, vectorAffine.intputpointy };
            for (int i = 0; i < controls.Length; i++)
            {
                // values[i] belongs to controls[i], so both arrays must keep the same order.
                controls[i].Text = values[i].ToString();
                controls[i].ControlType = EControlType.数值;
            }
            // The point-list link has no number field, so it is emptied here; otherwise a link
            // left from the previously bound step would stay shown. The form test expects LoadFrom
            // to show the bound step's own link afterwards.
            linkControls10.Text = "";
            vectorAffine.LoadFrom();
        }

        #region  用户输入
        /// <summary>
        /// A number sets the field and drops its link; other text sets the link. Only the user's
        /// own edits set Modified, so what the steps write into the control changes nothing.
        /// </summary>
        private void linkControls_TextChanged(object sender, EventArgs e)
        {
            LinkControl linkControl = (LinkControl)sender;
            // Clearing Modified at once means a later write by a running step, which leaves
            // Modified unset, is not taken for a user edit.
            if (vectorAffine == null || vectorAffine.Loadfrom || !linkControl.Modified)
                return;
            linkControl.Modified = false;
            double value;
            // The point-list control always holds a link, even for text that parses as a number,
            // and TryParse uses the current culture. Example: "12.5" in linkControls2 sets pointx
            // to 12.5 and Linkstring1 to null; "点源.Col" in linkControls3 sets Linkstring2 and
            // leaves pointy as it was.
            bool isValue = double.TryParse(linkControl.Text, out value) && linkControl != linkControls10;
            string link = isValue ? null : linkControl.Text;
            linkControl.ControlType = isValue ? EControlType.数值 : EControlType.引用;
            if (linkControl == linkControls2) { vectorAffine.Linkstring1 = link; if (isValue) vectorAffine.pointx = value; }
            else if (linkControl == linkControls3) { vectorAffine.Linkstring2 = link; if (isValue) vectorAffine.pointy = value; }
            else if (linkControl == linkControls4) { vectorAffine.Linkstring3 = link; if (isValue) vectorAffine.pointangle = value; }
            else if (linkControl == linkControls5) { vectorAffine.Linkstring4 = link; if (isValue) vectorAffine.pointtx = value; }
            else if (linkControl == linkControls6) { vectorAffine.Linkstring5 = link; if (isValue) vectorAffine.pointty = value; }
            else if (linkControl == linkControls7) { vectorAffine.Linkstring6 = link; if (isValue) vectorAffine.pointtangle = value; }
            else if (linkControl == linkControls8) { vectorAffine.Linkstring7 = link; if (isValue) vectorAffine.intputpointx = value; }
            else if (linkControl == linkControls9) { vectorAffine.Linkstring8 = link; if (isValue) vectorAffine.intputpointy = value; }
            else vectorAffine.Linkstring9 = link;
        }

        private void cComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vectorAffine == null || vectorAffine.Loadfrom)
                return;
            vectorAffine.VetorAffrinetype = (VetorAffrinetype)cComboBox1.SelectedIndex;
        }

        private void cRadioBox_CheckedChanged(object sender, EventArgs e)
        {
            if (vectorAffine == null || vectorAffine.Loadfrom)
                return;
            // Both buttons raise this on a switch; reading cRadioBox2 gives the same result from
            // either.
            vectorAffine.tranType = cRadioBox2.Checked ? TranType.listpoint : TranType.Point;
            panel7.Visible = cRadioBox2.Checked;
        }
        #endregion
    }
}
