/*
 * Shows a horizontal, non-wrapping row of flat, link-style buttons, one per department, inside the
 * designer's scrolling flow panel. Assigning Departments or resizing the control rebuilds every
 * button: the old ones are removed and disposed, and the new ones get click and hover handlers.
 * The panel is then sized to the control and scrolled to the last button. A click stores the
 * clicked department's id in DepartmentID before raising DepartmentClick, and hovering swaps the
 * button's colors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace QuataVik {
    public partial class OrganizationControl : UserControl {
        /// <summary>
        /// Each entry becomes one button, in list order; a null list leaves no buttons.
        /// </summary>
        private List<Department> _departments;
        /// <summary>
        /// Holds the buttons now in the panel so the next rebuild can remove and dispose them;
        /// RemoveAllButtons creates the list on first use.
        /// </summary>
        private List<Button> _buttons;

        public List<Department> Departments {
            get { return _departments; }
            set {
                // Every assignment rebuilds the buttons, even when the same list is set again.
                _departments = value;
                RefreshButtons();
            }
        }

        public string DepartmentID { get; set; }

        public DepartmentClickEvent DepartmentClick { get; set; }

        public OrganizationControl() {
            InitializeComponent();
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Lets OnNotifyMessage below receive window messages.
            this.SetStyle(ControlStyles.EnableNotifyMessage, true);
        }

        private void RefreshButtons() {
            RemoveAllButtons();

            if (Departments != null) {
                var size = new Size(0, 0);

                foreach (var department in Departments) {
                    var button = new Button() {
                        FlatStyle = FlatStyle.Flat,
                        FlatAppearance = { BorderSize = 0 },
                        Text = string.Format("＞ {0}", department.name),
                        Tag = department,
                        Size = new Size(0, 0),
                        Visible = true,
                        AutoSize = true,
                    };
                    button.ForeColor = ColorTranslator.FromHtml("#3296FA");
                    button.Click += ButtonClick;
                    button.MouseEnter += ButtonMouseEnter;
                    button.MouseLeave += ButtonMouseLeave;

                    this.flowLayoutPanel.Controls.Add(button);
                    _buttons.Add(button);
                    // Only the last button's size survives the loop, so the last button's height
                    // decides the minimum control height.
                    size = button.ClientSize;
                }

                // Skipped for a null list, so the panel then keeps its previous size.
                CalcButtonsSize(size);
            }
        }

        private void RemoveAllButtons() {
            if (_buttons != null) {
                foreach (var button in _buttons) {
                    this.flowLayoutPanel.Controls.Remove(button);
                    button.Dispose();
                }
                _buttons.Clear();
            } else {
                // The first call creates the list, so RefreshButtons can add to it right after.
                _buttons = new List<Button>(0);
            }
        }

        private void ButtonClick(object sender, EventArgs e) {
            var button = sender as Button;
            if (button != null) {
                var department = button.Tag as Department;
                if (department != null) {
                    // Set before the event fires so a DepartmentClick handler can read the new id.
                    this.DepartmentID = department.id;
                }
            }

            // Handlers receive the clicked button as sender, not this control.
            if (DepartmentClick != null)
                DepartmentClick(sender, e);
        }
        private void ButtonMouseEnter(object sender, EventArgs e) {
            var button = sender as Button;
            if (button != null) {
                button.BackColor = ColorTranslator.FromHtml("#3296FA");
                button.ForeColor = ColorTranslator.FromHtml("#FFFFFF");
            }
        }

        private void ButtonMouseLeave(object sender, EventArgs e) {
            var button = sender as Button;
            if (button != null) {
                // Restores the control's own background rather than the color the button had
                // before hovering.
                button.BackColor = this.BackColor;
                button.ForeColor = ColorTranslator.FromHtml("#3296FA");
            }
        }

        private void CalcButtonsSize(Size size) {
            this.flowLayoutPanel.Size = this.ClientSize;
            // A 23-pixel-high button forces a client height of at least 46; with no departments
            // the height is 0 and nothing changes.
            if (this.ClientSize.Height < size.Height * 2) {
                this.ClientSize = new Size(this.ClientSize.Width, size.Height * 2);
            }

            // Keeps the last department in view.
            if (this.flowLayoutPanel.Controls.Count > 0)
                this.flowLayoutPanel.ScrollControlIntoView(this.flowLayoutPanel.Controls[this.flowLayoutPanel.Controls.Count - 1]);

            this.flowLayoutPanel.ResumeLayout(false);
            this.flowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            // A resize rebuilds all the buttons instead of only laying them out again.
            RefreshButtons();
        }

        protected override void OnNotifyMessage(Message m) {
            // Messages with code 20 stop here; all others reach the base handler.
            if (m.Msg != 20)
                base.OnNotifyMessage(m);
        }
    }
}
