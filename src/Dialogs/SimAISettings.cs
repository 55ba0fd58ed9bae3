using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Settings of the SimAI mode: the route type of the flight plans and who flies the taxi in
    /// and the take-off.
    /// </summary>
    public class SimAISettings : ProfileSettingsForm
    {
        internal ComboBox cbRouteType;
        internal ComboBox cbTaxiIn;
        internal ComboBox cbTakeoff;

        /// <summary>
        /// Builds the dialog from the current profile.
        /// </summary>
        public SimAISettings()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            cbRouteType = AddEnumCombo("Route type", typeof(ROUTING_TYPE), profile.RouteType);
            cbTaxiIn = AddEnumCombo("Taxi in handled by", typeof(SIMAI_OPMODE), profile.SimAiTaxiIn);
            cbTakeoff = AddEnumCombo("Take-off handled by", typeof(SIMAI_OPMODE), profile.SimAiTakeOff);
            FinishLayout("SimAI settings");
        }

        /// <summary>
        /// Writes the selections to the profile.
        /// </summary>
        public override void SaveSettings()
        {
            profile.RouteType = (ROUTING_TYPE)cbRouteType.SelectedItem;
            profile.SimAiTaxiIn = (SIMAI_OPMODE)cbTaxiIn.SelectedItem;
            profile.SimAiTakeOff = (SIMAI_OPMODE)cbTakeoff.SelectedItem;
        }
    }
}
