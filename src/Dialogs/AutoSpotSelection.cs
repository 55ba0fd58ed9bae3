using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Preferences of auto-spotting, shown before it starts: how long each aircraft is watched
    /// and which phases are preferred.
    /// </summary>
    public class AutoSpotSelection : ProfileSettingsForm
    {
        internal NumericUpDown nudMinutes;
        internal CheckBox cbPreferLanding;
        internal CheckBox cbPreferTakeoff;
        internal CheckBox cbIncludeTaxi;
        internal CheckBox cbPreferPushPark;

        /// <summary>
        /// Builds the dialog from the current profile.
        /// </summary>
        public AutoSpotSelection()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            nudMinutes = AddNumeric("Minutes per aircraft", profile.AutoSpotMinutes, 0.5, 60, 1);
            cbPreferLanding = AddCheckBox("Prefer landings", profile.AutoSpotPreferLanding);
            cbPreferTakeoff = AddCheckBox("Prefer take-offs", profile.AutoSpotPreferTakeoff);
            cbIncludeTaxi = AddCheckBox("Include taxiing aircraft", profile.AutoSpotIncludeTaxi);
            cbPreferPushPark = AddCheckBox("Prefer pushback and parking", profile.AutoSpotPreferPushPark);
            FinishLayout("Auto-spotting");
        }

        /// <summary>
        /// Writes the preferences to the profile.
        /// </summary>
        public override void SaveSettings()
        {
            profile.AutoSpotMinutes = (double)nudMinutes.Value;
            profile.AutoSpotPreferLanding = cbPreferLanding.Checked;
            profile.AutoSpotPreferTakeoff = cbPreferTakeoff.Checked;
            profile.AutoSpotIncludeTaxi = cbIncludeTaxi.Checked;
            profile.AutoSpotPreferPushPark = cbPreferPushPark.Checked;
        }
    }
}
