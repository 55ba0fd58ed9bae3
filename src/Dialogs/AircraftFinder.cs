using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Changes the model of one live AI aircraft. The new title is picked from the model database
    /// entries of the aircraft's type that are installed, or from the tree of all installed
    /// liveries. Apply stores it as the fixed model of the aircraft's transponder code (written
    /// with the profile) and removes the aircraft, so that the feed creates it again.
    /// </summary>
    public class AircraftFinder : Form
    {
        private static AircraftFinder instance;
        private Definitions profile = Definitions.Instance;
        private AiAircraft aircraft;
        private bool liveriesScanned = false;
        private Label lbAircraft;
        private Label lbModels;
        internal ListBox lbModelList;
        private Label lbLiveries;
        internal TreeView tvLiveries;
        private ProgressBar pbScan;
        internal Label lbSelected;
        private Button bApply;
        private Button bCancel;

        /// <summary>
        /// The one window; a new one is made when none exists or the last one was disposed.
        /// </summary>
        public static AircraftFinder Instance
        {
            get
            {
                if (instance == null || instance.IsDisposed)
                {
                    instance = new AircraftFinder();
                }
                return instance;
            }
        }

        private AircraftFinder()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lbAircraft = new Label() { AutoSize = true, Location = new Point(12, 12) };
            lbModels = new Label() { AutoSize = true, Location = new Point(12, 40) };
            lbModelList = new ListBox() { Location = new Point(12, 60), Size = new Size(280, 300) };
            lbModelList.SelectedIndexChanged += new EventHandler(lbModelList_SelectedIndexChanged);
            lbLiveries = new Label() { AutoSize = true, Location = new Point(305, 40), Text = "All installed liveries" };
            tvLiveries = new TreeView() { Location = new Point(305, 60), Size = new Size(380, 280) };
            tvLiveries.AfterSelect += new TreeViewEventHandler(tvLiveries_AfterSelect);
            pbScan = new ProgressBar() { Location = new Point(305, 345), Size = new Size(380, 15) };
            lbSelected = new Label() { AutoSize = true, Location = new Point(12, 372) };
            bApply = new Button() { Text = "Apply", Location = new Point(515, 395), Enabled = false };
            bApply.Click += new EventHandler(bApply_Click);
            bCancel = new Button() { Text = "Cancel", Location = new Point(605, 395), DialogResult = DialogResult.Cancel };
            this.Controls.AddRange(new Control[] { lbAircraft, lbModels, lbModelList, lbLiveries, tvLiveries, pbScan, lbSelected, bApply, bCancel });
            this.AcceptButton = bApply;
            this.CancelButton = bCancel;
            this.ClientSize = new Size(697, 430);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = "Change model";
        }

        /// <summary>
        /// Shows the given aircraft and the models of its type; scans the installed liveries on
        /// first use.
        /// </summary>
        public void Initialize(AiAircraft aircraft)
        {
            this.aircraft = aircraft;
            lbSelected.Text = "";
            bApply.Enabled = false;
            lbModelList.Items.Clear();
            if (aircraft == null)
            {
                lbAircraft.Text = "No aircraft";
                lbModels.Text = "";
                return;
            }
            lbAircraft.Text = aircraft.callsign + "  " + aircraft.displayedType + "  " + aircraft.title;
            lbModels.Text = "Model database, type " + aircraft.displayedType;
            if (profile.aiDB != null && profile.aiDB.models != null && aircraft.displayedType != null)
            {
                foreach (AiModel am in profile.aiDB.models)
                {
                    if (am.typeMappings != null && am.typeMappings.Contains(aircraft.displayedType.ToUpper())
                        && profile.IsAircraftTitleValid(am.modelName) && !lbModelList.Items.Contains(am.modelName))
                    {
                        lbModelList.Items.Add(am.modelName);
                    }
                }
            }
            if (!liveriesScanned)
            {
                liveriesScanned = true;
                try
                {
                    new SimObjectFinder(tvLiveries, pbScan).Scan();
                }
                catch (Exception ex)
                {
                    profile.logIt("AircraftFinder: livery scan failed: " + ex.Message);
                }
            }
        }

        private void SelectTitle(string title)
        {
            lbSelected.Text = title;
            bApply.Enabled = aircraft != null && title.Length > 0;
        }

        private void lbModelList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lbModelList.SelectedItem != null)
            {
                SelectTitle(lbModelList.SelectedItem.ToString());
            }
        }

        private void tvLiveries_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Liveries are the third tree level, shown as "title | variation".
            if (e.Node.Level == 2)
            {
                string text = e.Node.Text;
                int sep = text.LastIndexOf(" | ");
                SelectTitle(sep >= 0 ? text.Substring(0, sep) : text);
            }
        }

        private void bApply_Click(object sender, EventArgs e)
        {
            ApplyModel(lbSelected.Text);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Gives the aircraft the title, stores it for the aircraft's transponder code and
        /// removes the aircraft from the simulator so that it is created again with that model.
        /// </summary>
        public void ApplyModel(string title)
        {
            profile.logIt("Model of " + aircraft.callsign + " changed from " + aircraft.title + " to " + title);
            aircraft.title = title;
            profile.AddIcao24Assignment(aircraft);
            MainDialog.Instance.RemoveAiAircraft(aircraft.objectId, false, 8);
        }
    }
}
