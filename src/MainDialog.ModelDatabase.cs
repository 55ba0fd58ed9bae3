using System;
using System.Windows.Forms;

namespace BellaRia
{
    public partial class MainDialog
    {
        /// <summary>
        /// Opens the AI model database window; the state picture then shows the model set chosen
        /// there.
        /// </summary>
        private void buttonAcDb_Click(object sender, EventArgs e)
        {
            using (ModelDatabaseWindow modelDb = new ModelDatabaseWindow())
            {
                modelDb.ShowDialog(this);
            }
            SetModelDbImage();
        }
    }
}
