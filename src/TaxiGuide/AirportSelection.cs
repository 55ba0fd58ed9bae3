using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BellaRia.TaxiGuide
{
    /// <summary>
    /// Lists the airports near the user (nearest first) for the taxi guide. A double-click or
    /// OK raises OnItemSelected with the chosen ICAO code and closes the list; Cancel closes it
    /// without a choice.
    /// </summary>
    public class AirportSelection : Form
    {
        public delegate void SelectionDelegate(string icao);
        /// <summary>
        /// Raised with the chosen ICAO code just before the list closes.
        /// </summary>
        public event SelectionDelegate OnItemSelected;

        private ListBox lbAirports;
        private Button bOk;
        private Button bCancel;

        /// <summary>
        /// The list shows the codes in the given order, the first one selected.
        /// </summary>
        public AirportSelection(List<string> icaos)
        {
            InitializeComponent();
            foreach (string icao in icaos)
            {
                lbAirports.Items.Add(icao);
            }
            if (lbAirports.Items.Count > 0)
            {
                lbAirports.SelectedIndex = 0;
            }
        }

        private void InitializeComponent()
        {
            lbAirports = new ListBox();
            bOk = new Button();
            bCancel = new Button();
            SuspendLayout();

            lbAirports.Location = new Point(12, 12);
            lbAirports.Size = new Size(200, 160);
            lbAirports.Name = "lbAirports";
            lbAirports.MouseDoubleClick += new MouseEventHandler(lbAirports_MouseDoubleClick);

            bOk.Location = new Point(12, 180);
            bOk.Size = new Size(95, 27);
            bOk.Name = "bOk";
            bOk.Text = "OK";
            bOk.Click += new EventHandler(bOk_Click);

            bCancel.Location = new Point(117, 180);
            bCancel.Size = new Size(95, 27);
            bCancel.Name = "bCancel";
            bCancel.Text = "Cancel";
            bCancel.Click += new EventHandler(bCancel_Click);

            AcceptButton = bOk;
            CancelButton = bCancel;
            ClientSize = new Size(224, 219);
            Controls.Add(lbAirports);
            Controls.Add(bOk);
            Controls.Add(bCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AirportSelection";
            Text = "Select airport";
            ResumeLayout(false);
        }

        private void SelectAndClose()
        {
            if (lbAirports.SelectedItem != null)
            {
                if (OnItemSelected != null)
                {
                    OnItemSelected(lbAirports.SelectedItem.ToString());
                }
                Close();
            }
        }

        private void lbAirports_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            SelectAndClose();
        }

        private void bOk_Click(object sender, EventArgs e)
        {
            SelectAndClose();
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
