/*
 * Loads the current model set into the list, scans the installed liveries into a tree when the
 * window is shown, and matches a selected tree node back to its Livery. Add passes that livery's
 * [fltsim] values, the typed types and airline, and the wing span from aircraft.cfg to
 * profile.AddModelToDataBase. The changed flag marks edits not yet written; they are written
 * before the set is switched and again when the window closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// The AI model database: picks the model set (profile.AiModelsType), lists the installed
    /// liveries and the models of the set, and maps a chosen livery to aircraft types and an
    /// airline. Changes are written to the set's file when the window closes.
    /// </summary>
    public class ModelDatabaseWindow : Form
    {
        private Definitions profile = Definitions.Instance;
        private SimObjectFinder finder;
        private Livery selectedLivery;
        /// <summary>
        /// Set by Add and Clear; reset only after a write on a set switch. Closing writes whenever
        /// it is still set.
        /// </summary>
        private bool changed = false;
        private ComboBox cbModelSet;
        private TextBox tbFilter;
        private TreeView tvLiveries;
        private ProgressBar pbScan;
        private Label lbModels;
        private ListBox lbModelList;
        private Label lbSelected;
        private TextBox tbTypes;
        private TextBox tbAirline;
        private Button bAdd;
        private Button bClear;
        private Button bClose;

        /// <summary>
        /// Shows the current model set; the liveries are scanned when the window is shown.
        /// </summary>
        public ModelDatabaseWindow()
        {
            InitializeComponent();
            // index = the *_MODELS value
            cbModelSet.Items.AddRange(new object[] { "Custom", "MT6", "UT2", "WOAI", "UTL", "BVAI", "FLAI", "AIGAIM" });
            // An out-of-range value leaves nothing selected, so cbModelSet.Text is empty and the
            // header from FillModelList shows no set name.
            if (profile.AiModelsType >= 0 && profile.AiModelsType < cbModelSet.Items.Count)
            {
                cbModelSet.SelectedIndex = profile.AiModelsType;
            }
            // Attached only after the initial SelectedIndex is set, so opening the window neither
            // writes nor reads the database again.
            cbModelSet.SelectedIndexChanged += new EventHandler(cbModelSet_SelectedIndexChanged);
            FillModelList();
        }

        private void InitializeComponent()
        {
            Label lbSet = new Label() { AutoSize = true, Location = new Point(12, 15), Text = "Model set" };
            cbModelSet = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 12), Size = new Size(120, 21) };
            Label lbLiveries = new Label() { AutoSize = true, Location = new Point(12, 45), Text = "Installed liveries, filter:" };
            tbFilter = new TextBox() { Location = new Point(150, 42), Size = new Size(230, 20) };
            tbFilter.TextChanged += new EventHandler(tbFilter_TextChanged);
            tvLiveries = new TreeView() { Location = new Point(12, 68), Size = new Size(368, 330) };
            tvLiveries.AfterSelect += new TreeViewEventHandler(tvLiveries_AfterSelect);
            pbScan = new ProgressBar() { Location = new Point(12, 402), Size = new Size(368, 12) };
            lbModels = new Label() { AutoSize = true, Location = new Point(395, 45) };
            lbModelList = new ListBox() { Location = new Point(395, 68), Size = new Size(400, 346), HorizontalScrollbar = true };
            lbSelected = new Label() { AutoSize = true, Location = new Point(12, 424), Text = "Select a livery to map it" };
            Label lbTypes = new Label() { AutoSize = true, Location = new Point(12, 452), Text = "Types (e.g. B738;B737)" };
            tbTypes = new TextBox() { Location = new Point(150, 449), Size = new Size(130, 20) };
            Label lbAirline = new Label() { AutoSize = true, Location = new Point(295, 452), Text = "Airline (ICAO)" };
            tbAirline = new TextBox() { Location = new Point(380, 449), Size = new Size(60, 20) };
            bAdd = new Button() { Text = "Add to database", Location = new Point(455, 446), Size = new Size(110, 25), Enabled = false };
            bAdd.Click += new EventHandler(bAdd_Click);
            bClear = new Button() { Text = "Clear database", Location = new Point(575, 446), Size = new Size(110, 25) };
            bClear.Click += new EventHandler(bClear_Click);
            bClose = new Button() { Text = "Close", Location = new Point(720, 485), DialogResult = DialogResult.OK };
            this.Controls.AddRange(new Control[] { lbSet, cbModelSet, lbLiveries, tbFilter, tvLiveries, pbScan, lbModels, lbModelList, lbSelected, lbTypes, tbTypes, lbAirline, tbAirline, bAdd, bClear, bClose });
            this.CancelButton = bClose;
            this.ClientSize = new Size(807, 520);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "AI model database";
            this.Shown += new EventHandler(ModelDatabaseWindow_Shown);
            this.FormClosed += new FormClosedEventHandler(ModelDatabaseWindow_FormClosed);
        }

        private void ModelDatabaseWindow_Shown(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                // Scanning runs on the UI thread under a wait cursor. A failure is logged and
                // leaves the tree as the scan left it.
                finder = new SimObjectFinder(tvLiveries, pbScan);
                finder.Scan();
            }
            catch (Exception ex)
            {
                profile.logIt("Model database: livery scan failed: " + ex.Message);
            }
            Cursor = Cursors.Default;
        }

        private void FillModelList()
        {
            lbModelList.Items.Clear();
            if (profile.aiDB != null && profile.aiDB.models != null)
            {
                foreach (AiModel am in profile.aiDB.models)
                {
                    lbModelList.Items.Add(am.modelName + "  [" + (am.typeMappings != null ? string.Join(";", am.typeMappings) : "") + "]  " + am.airlineMapping);
                }
            }
            lbModels.Text = "Model database " + cbModelSet.Text + ": " + lbModelList.Items.Count + " models";
        }

        private void cbModelSet_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The write happens while AiModelsType still holds the old set, before it is switched
            // and the new set is read.
            if (changed)
            {
                profile.WriteAircraftDatabase();
                changed = false;
            }
            profile.AiModelsType = cbModelSet.SelectedIndex;
            profile.ReadAircraftDatabase();
            FillModelList();
        }

        private void tbFilter_TextChanged(object sender, EventArgs e)
        {
            // Nothing is filtered until a scan has produced livery data. The tree is rebuilt for
            // the filter text and fully expanded.
            if (finder != null && finder.liveryData != null)
            {
                finder.AddLiveriesToTreeList(tbFilter.Text);
                tvLiveries.ExpandAll();
            }
        }

        private void tvLiveries_AfterSelect(object sender, TreeViewEventArgs e)
        {
            selectedLivery = null;
            // Liveries are the third tree level, shown as "title | variation".
            if (e.Node.Level == 2 && finder != null)
            {
                foreach (Livery l in finder.liveryData)
                {
                    // The parent's text must also match the aircraft folder name, because the same
                    // "title | variation" can appear under two folders.
                    if (e.Node.Text.Equals(l.title + " | " + l.uiVariation) && e.Node.Parent.Text.Equals(l.aircraftdir.Name))
                    {
                        selectedLivery = l;
                        break;
                    }
                }
            }
            lbSelected.Text = selectedLivery != null ? selectedLivery.title : "Select a livery to map it";
            bAdd.Enabled = selectedLivery != null;
        }

        /// <summary>
        /// The value of a key=value line of the livery's [fltsim] entry, or "" when it is absent.
        /// </summary>
        private static string LiveryValue(Livery livery, string key)
        {
            foreach (string line in livery.acdata)
            {
                // eq > 0 skips lines without '=' or starting with it. Keys are trimmed and
                // compared case-insensitively, and the first match wins. Quotes are removed, so
                // atc_parking_types = "GATE" gives GATE.
                int eq = line.IndexOf('=');
                if (eq > 0 && line.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Replace("\"", "").Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// wing_span of the aircraft.cfg beside the livery, 0 when it has none.
        /// </summary>
        private static double WingSpan(Livery livery)
        {
            string cfg = Path.Combine(livery.aircraftdir.FullName, "aircraft.cfg");
            double span = 0;
            if (File.Exists(cfg))
            {
                // The loop has no break, so the last wing_span line wins. The value is cut at the
                // first ';' or '/' and parsed with '.' as the decimal point. "wing_span = 35.8
                // ;ft" gives 35.8, and text that does not parse gives 0.
                foreach (string line in File.ReadAllLines(cfg))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && line.Substring(0, eq).Trim().Equals("wing_span", StringComparison.OrdinalIgnoreCase))
                    {
                        string value = line.Substring(eq + 1).Split(new char[] { ';', '/' })[0].Trim();
                        double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out span);
                    }
                }
            }
            return span;
        }

        private void bAdd_Click(object sender, EventArgs e)
        {
            // Types and airline are trimmed and upper-cased as typed, and a null variation is
            // passed as "". Nothing is written to the file here, only marked as changed.
            profile.AddModelToDataBase(selectedLivery.aircraftdir.Name, LiveryValue(selectedLivery, "atc_airline"), selectedLivery.uiVariation ?? "",
                selectedLivery.title, tbTypes.Text.Trim().ToUpper(), tbAirline.Text.Trim().ToUpper(), LiveryValue(selectedLivery, "atc_parking_types"), WingSpan(selectedLivery));
            changed = true;
            FillModelList();
        }

        private void bClear_Click(object sender, EventArgs e)
        {
            // Clearing affects only the loaded set in memory. The file changes when changed is
            // next acted on, at a set switch or on close.
            if (MessageBox.Show("Remove all models of this set?", "AI model database", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                profile.ClearDatabase();
                changed = true;
                FillModelList();
            }
        }

        private void ModelDatabaseWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (changed)
            {
                profile.WriteAircraftDatabase();
            }
        }
    }
}
