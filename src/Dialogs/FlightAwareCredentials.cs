using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Asks for the FlightAware user name and API key. They are kept in the profile for this
    /// session only (Definitions.WriteXML does not save them).
    /// </summary>
    public class FlightAwareCredentials : ProfileSettingsForm
    {
        internal TextBox tbUser;
        internal TextBox tbApiKey;

        /// <summary>
        /// Builds the dialog from the current profile.
        /// </summary>
        public FlightAwareCredentials()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            tbUser = AddTextBox("FlightAware user", profile.FlightAwareUser);
            tbApiKey = AddTextBox("FlightAware API key", profile.FlightAwareApiKey);
            AddLabel("Connect again after entering them.");
            ReserveSpace(20);
            FinishLayout("FlightAware credentials");
        }

        /// <summary>
        /// Writes user name and key to the profile.
        /// </summary>
        public override void SaveSettings()
        {
            profile.FlightAwareUser = tbUser.Text.Trim();
            profile.FlightAwareApiKey = tbApiKey.Text.Trim();
        }
    }
}
