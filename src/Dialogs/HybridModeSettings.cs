using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Settings of the hybrid mode: where a flight switches between live data and the
    /// simulator's AI on approach and on departure.
    /// </summary>
    public class HybridModeSettings : ProfileSettingsForm
    {
        internal NumericUpDown nudApproachThreshold;
        internal CheckBox cbDepartureByDist;
        internal NumericUpDown nudDepartureDist;
        internal NumericUpDown nudDepartureAlt;

        /// <summary>
        /// Builds the dialog from the current profile.
        /// </summary>
        public HybridModeSettings()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            nudApproachThreshold = AddNumeric("Approach threshold (ft)", profile.HybridApproachThreshold, 0, 60000, 0);
            cbDepartureByDist = AddCheckBox("Switch departures by distance (else by altitude)", profile.HybridDepartureSwitchByDist);
            nudDepartureDist = AddNumeric("Departure threshold (nm)", profile.HybridDepartureThresholdDist, 0, 500, 1);
            nudDepartureAlt = AddNumeric("Departure threshold (ft)", profile.HybridDepartureThresholdAlt, 0, 60000, 0);
            FinishLayout("Hybrid mode settings");
        }

        /// <summary>
        /// Writes the thresholds to the profile.
        /// </summary>
        public override void SaveSettings()
        {
            profile.HybridApproachThreshold = (double)nudApproachThreshold.Value;
            profile.HybridDepartureSwitchByDist = cbDepartureByDist.Checked;
            profile.HybridDepartureThresholdDist = (double)nudDepartureDist.Value;
            profile.HybridDepartureThresholdAlt = (double)nudDepartureAlt.Value;
        }
    }
}
