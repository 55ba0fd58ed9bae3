using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Chooses the sources of static (parked) aircraft: airliners, military, helicopters and GA,
    /// and whether gates are filled by their airline codes.
    /// </summary>
    public class ParkingSourceChoice : ProfileSettingsForm
    {
        internal CheckBox cbAirliners;
        internal CheckBox cbMilitary;
        internal CheckBox cbHelos;
        internal CheckBox cbGA;
        internal CheckBox cbByGateCodes;

        /// <summary>
        /// Builds the dialog from the current profile.
        /// </summary>
        public ParkingSourceChoice()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            cbAirliners = AddCheckBox("Airliners", profile.StaticAirliners);
            cbMilitary = AddCheckBox("Military", profile.StaticMilitary);
            cbHelos = AddCheckBox("Helicopters", profile.StaticHelos);
            cbGA = AddCheckBox("General aviation", profile.StaticGA);
            cbByGateCodes = AddCheckBox("Choose airlines by the gates' airline codes", profile.StaticByGateCodes);
            FinishLayout("Static aircraft sources");
        }

        /// <summary>
        /// Writes the choices to the profile.
        /// </summary>
        public override void SaveSettings()
        {
            profile.StaticAirliners = cbAirliners.Checked;
            profile.StaticMilitary = cbMilitary.Checked;
            profile.StaticHelos = cbHelos.Checked;
            profile.StaticGA = cbGA.Checked;
            profile.StaticByGateCodes = cbByGateCodes.Checked;
        }
    }
}
