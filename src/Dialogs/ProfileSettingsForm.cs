using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Common frame of the settings dialogs: a column of labelled controls loaded from the
    /// profile, with OK and Cancel. OK calls SaveSettings and closes; Cancel closes and writes
    /// nothing. The profile file itself is written by MainDialog on close (WriteXML).
    /// </summary>
    public class ProfileSettingsForm : Form
    {
        protected Definitions profile = Definitions.Instance;
        internal Button bOK;
        internal Button bCancel;
        private int nextTop = 12;

        /// <summary>
        /// Writes the dialog's control values to the profile. Called by OK.
        /// </summary>
        public virtual void SaveSettings()
        {
        }

        /// <summary>
        /// Adds a check box showing the given value.
        /// </summary>
        protected CheckBox AddCheckBox(string text, bool value)
        {
            CheckBox cb = new CheckBox();
            cb.Text = text;
            cb.Checked = value;
            cb.AutoSize = true;
            cb.Location = new Point(12, nextTop);
            this.Controls.Add(cb);
            nextTop += 26;
            return cb;
        }

        /// <summary>
        /// Adds a label and a numeric box; the value is held within min and max.
        /// </summary>
        protected NumericUpDown AddNumeric(string text, double value, double min, double max, int decimals)
        {
            AddLabel(text);
            NumericUpDown nud = new NumericUpDown();
            nud.DecimalPlaces = decimals;
            nud.Minimum = Convert.ToDecimal(min);
            nud.Maximum = Convert.ToDecimal(max);
            nud.Value = Convert.ToDecimal(Math.Min(max, Math.Max(min, value)));
            nud.Location = new Point(230, nextTop - 3);
            nud.Width = 90;
            this.Controls.Add(nud);
            nextTop += 28;
            return nud;
        }

        /// <summary>
        /// Adds a label and a drop-down list of the values of an enum, showing the given value.
        /// </summary>
        protected ComboBox AddEnumCombo(string text, Type enumType, object value)
        {
            AddLabel(text);
            ComboBox cb = new ComboBox();
            cb.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (object v in Enum.GetValues(enumType))
            {
                cb.Items.Add(v);
            }
            cb.SelectedItem = value;
            cb.Location = new Point(230, nextTop - 3);
            cb.Width = 120;
            this.Controls.Add(cb);
            nextTop += 28;
            return cb;
        }

        /// <summary>
        /// Adds a label and a text box showing the given text.
        /// </summary>
        protected TextBox AddTextBox(string text, string value)
        {
            AddLabel(text);
            TextBox tb = new TextBox();
            tb.Text = value;
            tb.Location = new Point(230, nextTop - 3);
            tb.Width = 200;
            this.Controls.Add(tb);
            nextTop += 28;
            return tb;
        }

        /// <summary>
        /// Adds a line of text.
        /// </summary>
        protected Label AddLabel(string text)
        {
            Label lb = new Label();
            lb.Text = text;
            lb.AutoSize = true;
            lb.Location = new Point(12, nextTop);
            this.Controls.Add(lb);
            return lb;
        }

        /// <summary>
        /// Leaves the given height free for controls a dialog places itself; returns its top.
        /// </summary>
        protected int ReserveSpace(int height)
        {
            int top = nextTop;
            nextTop += height;
            return top;
        }

        /// <summary>
        /// Adds OK and Cancel below the controls and sizes the dialog around them.
        /// </summary>
        protected void FinishLayout(string title)
        {
            int width = 360;
            foreach (Control c in this.Controls)
            {
                width = Math.Max(width, c.Right + 12);
            }
            bOK = new Button();
            bOK.Text = "OK";
            bOK.Location = new Point(width - 180, nextTop + 8);
            bOK.Click += new EventHandler(bOK_Click);
            bCancel = new Button();
            bCancel.Text = "Cancel";
            bCancel.DialogResult = DialogResult.Cancel;
            bCancel.Location = new Point(width - 90, nextTop + 8);
            this.Controls.Add(bOK);
            this.Controls.Add(bCancel);
            this.AcceptButton = bOK;
            this.CancelButton = bCancel;
            this.Text = title;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(width, nextTop + 44);
        }

        private void bOK_Click(object sender, EventArgs e)
        {
            SaveSettings();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
