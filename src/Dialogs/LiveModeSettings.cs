using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Settings of the live mode: which ground phases of live flights are shown and whether live
    /// GA flights are taken.
    /// </summary>
    public class LiveModeSettings : ProfileSettingsForm
    {
        internal CheckBox cbTakeOff;
        internal CheckBox cbTaxiIn;
        internal CheckBox cbTaxiOut;
        internal CheckBox cbAllowLiveGa;

        /// <summary>
        /// Builds the dialog from the current profile.
        /// </summary>
        public LiveModeSettings()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            cbTakeOff = AddCheckBox("Live take-off", profile.LiveTakeOff);
            cbTaxiIn = AddCheckBox("Live taxi in", profile.LiveTaxiIn);
            cbTaxiOut = AddCheckBox("Live taxi out", profile.LiveTaxiOut);
            cbAllowLiveGa = AddCheckBox("Allow live GA flights", profile.AllowLiveGa);
            FinishLayout("Live mode settings");
        }

        /// <summary>
        /// Writes the check boxes to the profile.
        /// </summary>
        public override void SaveSettings()
        {
            profile.LiveTakeOff = cbTakeOff.Checked;
            profile.LiveTaxiIn = cbTaxiIn.Checked;
            profile.LiveTaxiOut = cbTaxiOut.Checked;
            profile.AllowLiveGa = cbAllowLiveGa.Checked;
        }
    }
}
