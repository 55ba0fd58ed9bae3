/*
 * Loads the panel.cfg from the Panel folder beside the current aircraft file into a PanelCfg and
 * lists its 2D windows. The user can reorder, add and remove gauges, then write the file back or
 * restore the first saved copy. Every handler works on the shared panelcfg and then rebuilds the
 * list from it, so the list always mirrors the in-memory file. Writing keeps a one-time "_orig"
 * copy and a "_FFXBAK" copy of the file being replaced, and the aircraft is reloaded after each
 * write or restore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using BellaRia.ConfigFiles;

namespace BellaRia.TaxiGuide
{
  public class GaugeInstaller : Form
  {

        /// <summary>
        /// Taken from MainDialog when the form is built; while it is null, write and restore do
        /// nothing.
        /// </summary>
        private string airFile;
        /// <summary>
        /// Stays null when no panel.cfg was found, which the click handlers check before use; a
        /// restore replaces it with a fresh parse.
        /// </summary>
        private PanelCfg panelcfg;

        public GaugeInstaller()
        {
            InitializeComponent();
            // Write is enabled only once a panel.cfg has actually been read.
            bWriteCfg.Enabled = false;
            if (MainDialog.Instance.airFile != null)
            {
                airFile = MainDialog.Instance.airFile;
                FileInfo fi = new FileInfo(airFile);
                if (fi.Exists)
                {
                    FileInfo panelfi = new FileInfo(Path.Combine(Path.Combine(fi.Directory.FullName, "Panel"), "panel.cfg"));
                    if (panelfi.Exists)
                    {
                        StreamReader sr = new StreamReader(panelfi.FullName, Encoding.Default);
                        panelcfg = new PanelCfg(panelfi);
                        // ReadData hands back the reader, and the returned one is what gets
                        // closed.
                        sr = panelcfg.ReadData(sr);
                        sr.Close();
                        bWriteCfg.Enabled = true;
                        FillGaugesListBox();
                    }
                }
            }
        }


        private void bGaugeUp_Click(object sender, EventArgs e)
        {
            if (lbGauges.SelectedItem != null)
            {
                int index = lbGauges.SelectedIndex;
                // Gets the window number from the first two characters of the list text, which
                // FillGaugesListBox builds with make2Digits, so "03: GPS" gives 3.
                int gaugenumber = int.Parse(lbGauges.SelectedItem.ToString().Substring(0, 2));
                bool moved = panelcfg.MoveWindowUp(gaugenumber);
                FillGaugesListBox();
                // Refilling the list drops the selection, so the old index is reselected, shifted
                // up by one only when the window really moved: index 2 becomes 1 and the same
                // window stays selected.
                if (moved)
                    index--;
                lbGauges.SetSelected(index, true);
            }
        }

        private void bGaugeDown_Click(object sender, EventArgs e)
        {
            if (lbGauges.SelectedItem != null)
            {
                int index = lbGauges.SelectedIndex;
                int gaugenumber = int.Parse(lbGauges.SelectedItem.ToString().Substring(0, 2));
                bool moved = panelcfg.MoveWindowDown(gaugenumber);
                FillGaugesListBox();
                // Mirror of the up case: index 2 becomes 3 only when MoveWindowDown reports a
                // move.
                if (moved)
                    index++;
                lbGauges.SetSelected(index, true);
            }
        }

        private void bAddGauge_Click(object sender, EventArgs e)
        {
            if (panelcfg != null)
            {
                panelcfg.AddGauges();
                FillGaugesListBox();
            }
        }

        private void bRemoveGauge_Click(object sender, EventArgs e)
        {
            if (panelcfg != null)
            {
                panelcfg.RemoveGauges();
                FillGaugesListBox();
            }
        }

        private void bWriteCfg_Click(object sender, EventArgs e)
        {
            try
            {
                if (airFile != null && panelcfg != null)
                {
                    FileInfo fi = new FileInfo(airFile);
                    if (fi.Exists)
                    {
                        FileInfo panelfi = new FileInfo(Path.Combine(panelcfg.panelDir.FullName, "panel.cfg"));
                        // An existing "_FFXBAK" is deleted because File.Move below fails if its
                        // target exists. "_orig" is made only when neither copy exists, so it
                        // keeps the file from before the first write. First write: "_orig" is
                        // made, then panel.cfg becomes "_FFXBAK". Later writes: the old "_FFXBAK"
                        // is deleted and the current file takes its place.
                        if (File.Exists(panelfi.FullName + "_FFXBAK"))
                        {
                            File.Delete(panelfi.FullName + "_FFXBAK");
                        }
                        else if (!File.Exists(panelfi.FullName + "_orig"))
                        {
                            File.Copy(panelfi.FullName, panelfi.FullName + "_orig");
                        } 
                        File.Move(panelfi.FullName, panelfi.FullName + "_FFXBAK");
                        // Written with the same Encoding.Default used for reading.
                        StreamWriter sw = new StreamWriter(panelfi.FullName, false, Encoding.Default);
                        panelcfg.WriteData(sw);
                        sw.Close();
                        MessageBox.Show("Panel file written");

                        // Reload aircraft
                        MainDialog.Instance.ReloadAircraft();
                    }
                }
            }
            catch
            {
                // Any exception in the backup, move or write steps ends here.
                MessageBox.Show("Panel file could not be written!\nPlease try running LLTX -As Administrator-");
            }
        }

        private void buttonRestorePanel_Click(object sender, EventArgs e)
        {
            if (airFile != null && panelcfg != null)
            {
                FileInfo fi = new FileInfo(airFile);
                if (fi.Exists)
                {
                    // The backup lies where the file was written: the alias folder when the
                    // aircraft's panel.cfg names one.
                    FileInfo panelfi = new FileInfo(Path.Combine(panelcfg.panelDir.FullName, "panel.cfg"));
                    // This is the copy that bWriteCfg_Click makes on its first write.
                    string origName = panelfi.FullName + "_orig";
                    if (File.Exists(origName))
                    {
                        if (File.Exists(panelfi.FullName + "_FFXBAK"))
                        {
                            // With "_FFXBAK" gone, a later write skips both backup branches and
                            // just moves the restored file to "_FFXBAK", leaving "_orig" as it is.
                            File.Delete(panelfi.FullName + "_FFXBAK");
                        }
                        
                        // Overwrite is allowed because panel.cfg normally still exists as the
                        // edited file.
                        File.Copy(origName, panelfi.FullName, true);
                        // The list and a later write follow the restored file, not the edited one.
                        panelcfg = new PanelCfg(panelfi);
                        panelcfg.ReadData(new StreamReader(panelfi.FullName, Encoding.Default)).Close();
                        MessageBox.Show("Original panel.cfg restored");
                        // Reload aircraft
                        MainDialog.Instance.ReloadAircraft();
                        FillGaugesListBox();
                    }
                    else
                    {
                        MessageBox.Show("No backup data found - no changes to panel.cfg have been made!");
                    }
                }
            }
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Rebuilds the list from panelcfg after every change; a file without 2D panels disables
        /// editing, writing and restoring, and nothing in this form re-enables them.
        /// </summary>
        private void FillGaugesListBox()
        {
            if (panelcfg != null)
            {
                lbGauges.Items.Clear();
                if (panelcfg.twoDPanels != null)
                {
                    List<WindowSection> ws = panelcfg.twoDPanels.windows;
                    foreach (WindowSection win in ws)
                    {
                        // Window 3 named "GPS" becomes "03: GPS", padded to 30 characters, then
                        // "(Shift + 4)".
                        string winText = Definitions.make2Digits(win.windowNum) + ": " + win.name;
                        // Only windows 0 to 8 get a hint, Shift + 1 to Shift + 9; the Courier New
                        // list font keeps the padded hints aligned.
                        if (win.windowNum < 9)
                        {
                            while(winText.Length < 30)
                                winText += " ";
                            winText += "(Shift + " + (win.windowNum + 1) + ")";
                        }
                        lbGauges.Items.Add(winText);
                    }
                }
                else
                { 
                    bAddGauge.Enabled = false;
                    bRemoveGauge.Enabled = false;
                    bWriteCfg.Enabled = false;
                    buttonRestorePanel.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.bGaugeDown = new System.Windows.Forms.Button();
            this.bGaugeUp = new System.Windows.Forms.Button();
            this.bRemoveGauge = new System.Windows.Forms.Button();
            this.bAddGauge = new System.Windows.Forms.Button();
            this.lbGauges = new System.Windows.Forms.ListBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.buttonRestorePanel = new System.Windows.Forms.Button();
            this.bWriteCfg = new System.Windows.Forms.Button();
            this.bClose = new System.Windows.Forms.Button();
            this.groupBox2.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.bGaugeDown);
            this.groupBox2.Controls.Add(this.bGaugeUp);
            this.groupBox2.Controls.Add(this.bRemoveGauge);
            this.groupBox2.Controls.Add(this.bAddGauge);
            this.groupBox2.Controls.Add(this.lbGauges);
            this.groupBox2.Location = new System.Drawing.Point(13, 13);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox2.Size = new System.Drawing.Size(640, 226);
            this.groupBox2.TabIndex = 43;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "2D windows in panel.cfg";
            // 
            // bGaugeDown
            // 
            this.bGaugeDown.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bGaugeDown.Location = new System.Drawing.Point(19, 129);
            this.bGaugeDown.Margin = new System.Windows.Forms.Padding(4);
            this.bGaugeDown.Name = "bGaugeDown";
            this.bGaugeDown.Size = new System.Drawing.Size(29, 76);
            this.bGaugeDown.TabIndex = 4;
            this.bGaugeDown.Text = "D O W N";
            this.bGaugeDown.UseVisualStyleBackColor = true;
            this.bGaugeDown.Click += new System.EventHandler(this.bGaugeDown_Click);
            // 
            // bGaugeUp
            // 
            this.bGaugeUp.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bGaugeUp.Location = new System.Drawing.Point(19, 28);
            this.bGaugeUp.Margin = new System.Windows.Forms.Padding(4);
            this.bGaugeUp.Name = "bGaugeUp";
            this.bGaugeUp.Size = new System.Drawing.Size(29, 76);
            this.bGaugeUp.TabIndex = 3;
            this.bGaugeUp.Text = "U P ";
            this.bGaugeUp.UseVisualStyleBackColor = true;
            this.bGaugeUp.Click += new System.EventHandler(this.bGaugeUp_Click);
            // 
            // bRemoveGauge
            // 
            this.bRemoveGauge.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bRemoveGauge.Location = new System.Drawing.Point(524, 158);
            this.bRemoveGauge.Margin = new System.Windows.Forms.Padding(4);
            this.bRemoveGauge.Name = "bRemoveGauge";
            this.bRemoveGauge.Size = new System.Drawing.Size(100, 48);
            this.bRemoveGauge.TabIndex = 2;
            this.bRemoveGauge.Text = "Remove gauge";
            this.bRemoveGauge.UseVisualStyleBackColor = true;
            this.bRemoveGauge.Click += new System.EventHandler(this.bRemoveGauge_Click);
            // 
            // bAddGauge
            // 
            this.bAddGauge.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bAddGauge.Location = new System.Drawing.Point(524, 28);
            this.bAddGauge.Margin = new System.Windows.Forms.Padding(4);
            this.bAddGauge.Name = "bAddGauge";
            this.bAddGauge.Size = new System.Drawing.Size(100, 48);
            this.bAddGauge.TabIndex = 1;
            this.bAddGauge.Text = "Add gauge";
            this.bAddGauge.UseVisualStyleBackColor = true;
            this.bAddGauge.Click += new System.EventHandler(this.bAddGauge_Click);
            // 
            // lbGauges
            // 
            this.lbGauges.Font = new Font("Courier New", 8.25F, FontStyle.Regular);
            this.lbGauges.FormattingEnabled = true;
            this.lbGauges.ItemHeight = 14;
            this.lbGauges.Location = new System.Drawing.Point(65, 28);
            this.lbGauges.Margin = new System.Windows.Forms.Padding(4);
            this.lbGauges.Name = "lbGauges";
            this.lbGauges.Size = new System.Drawing.Size(443, 144);
            this.lbGauges.TabIndex = 0;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.buttonRestorePanel);
            this.groupBox7.Controls.Add(this.bWriteCfg);
            this.groupBox7.Location = new System.Drawing.Point(12, 245);
            this.groupBox7.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox7.Size = new System.Drawing.Size(643, 102);
            this.groupBox7.TabIndex = 42;
            this.groupBox7.TabStop = false;
            // 
            // buttonRestorePanel
            // 
            this.buttonRestorePanel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonRestorePanel.Location = new System.Drawing.Point(367, 23);
            this.buttonRestorePanel.Margin = new System.Windows.Forms.Padding(4);
            this.buttonRestorePanel.Name = "buttonRestorePanel";
            this.buttonRestorePanel.Size = new System.Drawing.Size(244, 63);
            this.buttonRestorePanel.TabIndex = 1;
            this.buttonRestorePanel.Text = "Restore original panel.cfg";
            this.buttonRestorePanel.UseVisualStyleBackColor = true;
            this.buttonRestorePanel.Click += new System.EventHandler(this.buttonRestorePanel_Click);
            // 
            // bWriteCfg
            // 
            this.bWriteCfg.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bWriteCfg.Location = new System.Drawing.Point(45, 23);
            this.bWriteCfg.Margin = new System.Windows.Forms.Padding(4);
            this.bWriteCfg.Name = "bWriteCfg";
            this.bWriteCfg.Size = new System.Drawing.Size(244, 63);
            this.bWriteCfg.TabIndex = 0;
            this.bWriteCfg.Text = "Write to panel.cfg";
            this.bWriteCfg.UseVisualStyleBackColor = true;
            this.bWriteCfg.Click += new System.EventHandler(this.bWriteCfg_Click);
            // 
            // bClose
            // 
            this.bClose.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bClose.Location = new System.Drawing.Point(248, 365);
            this.bClose.Margin = new System.Windows.Forms.Padding(4);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(144, 28);
            this.bClose.TabIndex = 44;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // GaugeInstaller
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(670, 411);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox7);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "GaugeInstaller";
            this.Text = "GaugeInstaller";
            this.groupBox2.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private IContainer components;
        private GroupBox groupBox2;
        private Button bGaugeDown;
        private Button bGaugeUp;
        private Button bRemoveGauge;
        private Button bAddGauge;
        /// <summary>
        /// Its item text is the only link from a selected row back to the window number used by the
        /// move handlers.
        /// </summary>
        private ListBox lbGauges;
        private GroupBox groupBox7;
        private Button buttonRestorePanel;
        private Button bWriteCfg;
        private Button bClose;
    }
}
