/*
 * A text box that shows gray placeholder text. Setting WaterMarkText writes it into Text in gray.
 * On Enter, text equal to the watermark is cleared and the earlier color comes back. On Leave, the
 * watermark returns if the box is empty or still shows it. SetForeColor remembers the previous
 * color so that Enter can restore it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace QuataVik
{
    public class WaterMarkTextBox : TextBox
    {
        string _waterMarkText = null;
        public string WaterMarkText
        {
            get
            {
                return _waterMarkText;
            }
            set
            {
                _waterMarkText = value;
                this.Text = value;
                SetForeColor(SystemColors.GrayText);
            }
        }

        Color _oldColor = SystemColors.WindowText;

        private IContainer components;

        public WaterMarkTextBox()
        {
            InitializeComponent();
            this.Leave += new EventHandler(WaterMark_Leave);
            this.Enter += new EventHandler(WaterMark_Enter);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        private void WaterMark_Leave(object sender, EventArgs e)
        {
            if (this.Text.Length == 0 || this.Text == WaterMarkText)
            {
                this.Text = WaterMarkText;
                SetForeColor(SystemColors.GrayText);
            }
        }

        private void WaterMark_Enter(object sender, EventArgs e)
        {
            // StringCompare treats a null watermark and empty text as equal, so an empty box with
            // no watermark is simply cleared again.
            if (StringUtil.StringCompare(this.Text, WaterMarkText) == 0)
            {
                this.Text = "";
                SetForeColor(_oldColor);
            }
        }

        private void SetForeColor(Color clr)
        {
            if (this.ForeColor != clr)
            {
                // Saving only on a real change keeps a second gray setting from overwriting
                // _oldColor with gray.
                _oldColor = this.ForeColor;
                this.ForeColor = clr;
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
