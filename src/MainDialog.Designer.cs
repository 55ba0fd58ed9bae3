namespace BellaRia
{
    public partial class MainDialog
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Creates the controls declared in MainDialog.cs: the traffic grid on the left with the
        /// counters and the own-flight box below it, the connection, data source, mode, range,
        /// option, offline traffic and weather/time groups on the right, and the tools row.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.dataGridView1 = new BellaRia.AmxDataGridView();
            this.Id = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PlaneName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Type = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Airline = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.From = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.To = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Bearing = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Distance = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Altitude = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.listboxContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.myFlightContextmenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.reviveRealFlightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ttSettings = new System.Windows.Forms.ToolTip(this.components);
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.buttonDisconnect = new System.Windows.Forms.Button();
            this.buttonAcDb = new System.Windows.Forms.Button();
            this.bSetWeather = new System.Windows.Forms.Button();
            this.bGeLiveView = new System.Windows.Forms.Button();
            this.bMetar = new System.Windows.Forms.Button();
            this.bSetTime = new System.Windows.Forms.Button();
            this.bLiveSettings = new System.Windows.Forms.Button();
            this.bHybridSettings = new System.Windows.Forms.Button();
            this.bSimAiSettings = new System.Windows.Forms.Button();
            this.bGASettings = new System.Windows.Forms.Button();
            this.bStaticSettings = new System.Windows.Forms.Button();
            this.bTaxiGuide = new System.Windows.Forms.Button();
            this.bEnableAiView = new System.Windows.Forms.Button();
            this.bRunwayCameras = new System.Windows.Forms.Button();
            this.cbRemoveDefault = new System.Windows.Forms.CheckBox();
            this.cbSuspend = new System.Windows.Forms.CheckBox();
            this.cbAllowFillIn = new System.Windows.Forms.CheckBox();
            this.cbAutoWeather = new System.Windows.Forms.CheckBox();
            this.cbAutoTime = new System.Windows.Forms.CheckBox();
            this.cbAutoRange = new System.Windows.Forms.CheckBox();
            this.cbLowAltLimit = new System.Windows.Forms.CheckBox();
            this.cbStaticAc = new System.Windows.Forms.CheckBox();
            this.cbAutoConnect = new System.Windows.Forms.CheckBox();
            this.cbHeliMil = new System.Windows.Forms.CheckBox();
            this.rbOpenSky = new System.Windows.Forms.RadioButton();
            this.rbRealTraffic = new System.Windows.Forms.RadioButton();
            this.rbNoDatasource = new System.Windows.Forms.RadioButton();
            this.rbLiveLive = new System.Windows.Forms.RadioButton();
            this.rbSimAi = new System.Windows.Forms.RadioButton();
            this.rbHybridMode = new System.Windows.Forms.RadioButton();
            this.nudQnH = new System.Windows.Forms.NumericUpDown();
            this.nudStaticCount = new System.Windows.Forms.NumericUpDown();
            this.nudMilCount = new System.Windows.Forms.NumericUpDown();
            this.trBRange = new System.Windows.Forms.TrackBar();
            this.labelTotalFlights = new System.Windows.Forms.Label();
            this.labelAllFlights = new System.Windows.Forms.Label();
            this.labelCost = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lbnumbw = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.lbMilPerc = new System.Windows.Forms.Label();
            this.lbTime = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lbMyFlightData = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.gbDetectRange = new System.Windows.Forms.GroupBox();
            this.gbMyFlight = new System.Windows.Forms.GroupBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBoxModelDB = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudQnH)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStaticCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMilCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trBRange)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxModelDB)).BeginInit();
            this.myFlightContextmenu.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.gbDetectRange.SuspendLayout();
            this.gbMyFlight.SuspendLayout();
            this.SuspendLayout();
            //
            // dataGridView1
            //
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Id,
            this.PlaneName,
            this.Type,
            this.Airline,
            this.From,
            this.To,
            this.Bearing,
            this.Distance,
            this.Altitude});
            this.dataGridView1.Location = new System.Drawing.Point(12, 12);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new System.Drawing.Size(640, 440);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dataGridView1_MouseDown);
            //
            // grid columns: object id, callsign, type, airline, from, to, bearing/heading, distance, altitude
            //
            this.Id.HeaderText = "Id";
            this.Id.Name = "Id";
            this.Id.ReadOnly = true;
            this.Id.Visible = false;
            this.PlaneName.FillWeight = 120F;
            this.PlaneName.HeaderText = "Callsign";
            this.PlaneName.Name = "PlaneName";
            this.PlaneName.ReadOnly = true;
            this.Type.HeaderText = "Type";
            this.Type.Name = "Type";
            this.Type.ReadOnly = true;
            this.Airline.FillWeight = 140F;
            this.Airline.HeaderText = "Airline";
            this.Airline.Name = "Airline";
            this.Airline.ReadOnly = true;
            this.From.HeaderText = "From";
            this.From.Name = "From";
            this.From.ReadOnly = true;
            this.To.HeaderText = "To";
            this.To.Name = "To";
            this.To.ReadOnly = true;
            this.Bearing.HeaderText = "Brg / Hdg";
            this.Bearing.Name = "Bearing";
            this.Bearing.ReadOnly = true;
            this.Distance.HeaderText = "Distance";
            this.Distance.Name = "Distance";
            this.Distance.ReadOnly = true;
            this.Altitude.HeaderText = "Altitude";
            this.Altitude.Name = "Altitude";
            this.Altitude.ReadOnly = true;
            //
            // listboxContextMenu: its items are built on each right click
            //
            this.listboxContextMenu.Name = "listboxContextMenu";
            this.listboxContextMenu.Size = new System.Drawing.Size(61, 4);
            //
            // myFlightContextmenu
            //
            this.myFlightContextmenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.reviveRealFlightToolStripMenuItem});
            this.myFlightContextmenu.Name = "myFlightContextmenu";
            this.myFlightContextmenu.Size = new System.Drawing.Size(170, 26);
            this.reviveRealFlightToolStripMenuItem.Name = "reviveRealFlightToolStripMenuItem";
            this.reviveRealFlightToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            this.reviveRealFlightToolStripMenuItem.Text = "Revive real flight";
            this.reviveRealFlightToolStripMenuItem.Click += new System.EventHandler(this.reviveRealFlightToolStripMenuItem_Click);
            //
            // openFileDialog1
            //
            this.openFileDialog1.FileName = "openFileDialog1";
            //
            // backgroundWorker1
            //
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            //
            // flight counters below the grid
            //
            this.labelTotalFlights.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelTotalFlights.Location = new System.Drawing.Point(12, 458);
            this.labelTotalFlights.Name = "labelTotalFlights";
            this.labelTotalFlights.Size = new System.Drawing.Size(60, 18);
            this.labelTotalFlights.Text = "0";
            this.ttSettings.SetToolTip(this.labelTotalFlights, "AI aircraft in the simulator");
            this.labelAllFlights.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelAllFlights.Location = new System.Drawing.Point(80, 458);
            this.labelAllFlights.Name = "labelAllFlights";
            this.labelAllFlights.Size = new System.Drawing.Size(60, 18);
            this.labelAllFlights.Text = "0";
            this.ttSettings.SetToolTip(this.labelAllFlights, "Flights reported by the data source");
            this.labelCost.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelCost.Location = new System.Drawing.Point(150, 458);
            this.labelCost.Name = "labelCost";
            this.labelCost.Size = new System.Drawing.Size(200, 18);
            this.labelCost.Text = "";
            this.lbnumbw.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lbnumbw.Location = new System.Drawing.Point(360, 458);
            this.lbnumbw.Name = "lbnumbw";
            this.lbnumbw.Size = new System.Drawing.Size(40, 18);
            this.lbnumbw.Text = "0";
            //
            // gbMyFlight
            //
            this.gbMyFlight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbMyFlight.Controls.Add(this.lbMyFlightData);
            this.gbMyFlight.Location = new System.Drawing.Point(12, 480);
            this.gbMyFlight.Name = "gbMyFlight";
            this.gbMyFlight.Size = new System.Drawing.Size(640, 60);
            this.gbMyFlight.TabStop = false;
            this.gbMyFlight.Text = "My flight";
            this.lbMyFlightData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbMyFlightData.Name = "lbMyFlightData";
            this.lbMyFlightData.Text = "";
            this.lbMyFlightData.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lbMyFlightData_MouseDown);
            //
            // groupBox9: tools
            //
            this.groupBox9.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox9.Controls.Add(this.buttonAcDb);
            this.groupBox9.Controls.Add(this.bGeLiveView);
            this.groupBox9.Controls.Add(this.bTaxiGuide);
            this.groupBox9.Controls.Add(this.bEnableAiView);
            this.groupBox9.Controls.Add(this.bRunwayCameras);
            this.groupBox9.Controls.Add(this.pictureBoxModelDB);
            this.groupBox9.Controls.Add(this.pictureBox2);
            this.groupBox9.Location = new System.Drawing.Point(12, 545);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(640, 65);
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Tools";
            this.buttonAcDb.Location = new System.Drawing.Point(10, 20);
            this.buttonAcDb.Name = "buttonAcDb";
            this.buttonAcDb.Size = new System.Drawing.Size(90, 35);
            this.buttonAcDb.Text = "Model DB";
            this.buttonAcDb.UseVisualStyleBackColor = true;
            this.buttonAcDb.Click += new System.EventHandler(this.buttonAcDb_Click);
            this.bGeLiveView.Location = new System.Drawing.Point(105, 20);
            this.bGeLiveView.Name = "bGeLiveView";
            this.bGeLiveView.Size = new System.Drawing.Size(90, 35);
            this.bGeLiveView.Text = "GE live view";
            this.bGeLiveView.UseVisualStyleBackColor = true;
            this.bGeLiveView.Click += new System.EventHandler(this.bGeLiveView_Click);
            this.bTaxiGuide.Location = new System.Drawing.Point(200, 20);
            this.bTaxiGuide.Name = "bTaxiGuide";
            this.bTaxiGuide.Size = new System.Drawing.Size(162, 35);
            this.bTaxiGuide.Text = "Taxi guide";
            this.bTaxiGuide.UseVisualStyleBackColor = true;
            this.bTaxiGuide.Click += new System.EventHandler(this.bTaxiGuide_Click);
            this.bEnableAiView.Location = new System.Drawing.Point(367, 20);
            this.bEnableAiView.Name = "bEnableAiView";
            this.bEnableAiView.Size = new System.Drawing.Size(90, 35);
            this.bEnableAiView.Text = "Enable AI view";
            this.bEnableAiView.UseVisualStyleBackColor = true;
            this.bEnableAiView.Click += new System.EventHandler(this.bEnableAiView_Click);
            this.bRunwayCameras.Location = new System.Drawing.Point(462, 20);
            this.bRunwayCameras.Name = "bRunwayCameras";
            this.bRunwayCameras.Size = new System.Drawing.Size(90, 35);
            this.bRunwayCameras.Text = "Runway cameras";
            this.bRunwayCameras.UseVisualStyleBackColor = true;
            this.bRunwayCameras.Click += new System.EventHandler(this.bRunwayCameras_Click);
            this.pictureBoxModelDB.Location = new System.Drawing.Point(557, 18);
            this.pictureBoxModelDB.Name = "pictureBoxModelDB";
            this.pictureBoxModelDB.Size = new System.Drawing.Size(40, 40);
            this.pictureBoxModelDB.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxModelDB.TabStop = false;
            this.pictureBoxModelDB.Click += new System.EventHandler(this.buttonAcDb_Click);
            this.pictureBox2.Location = new System.Drawing.Point(600, 18);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(35, 40);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox2.TabStop = false;
            //
            // groupBox6: simulator connection
            //
            this.groupBox6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox6.Controls.Add(this.buttonConnect);
            this.groupBox6.Controls.Add(this.buttonDisconnect);
            this.groupBox6.Controls.Add(this.pictureBox1);
            this.groupBox6.Location = new System.Drawing.Point(665, 12);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(325, 75);
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Simulator";
            this.buttonConnect.Location = new System.Drawing.Point(10, 20);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(110, 45);
            this.buttonConnect.TabIndex = 1;
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.UseVisualStyleBackColor = true;
            this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
            this.buttonDisconnect.Location = new System.Drawing.Point(125, 20);
            this.buttonDisconnect.Name = "buttonDisconnect";
            this.buttonDisconnect.Size = new System.Drawing.Size(110, 45);
            this.buttonDisconnect.TabIndex = 2;
            this.buttonDisconnect.Text = "Disconnect";
            this.buttonDisconnect.UseVisualStyleBackColor = true;
            this.buttonDisconnect.Click += new System.EventHandler(this.buttonDisconnect_Click);
            this.pictureBox1.Location = new System.Drawing.Point(260, 18);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabStop = false;
            //
            // groupBox1: data source, its radio buttons apart from the mode radios
            //
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.rbOpenSky);
            this.groupBox1.Controls.Add(this.rbRealTraffic);
            this.groupBox1.Controls.Add(this.rbNoDatasource);
            this.groupBox1.Location = new System.Drawing.Point(665, 92);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(325, 50);
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Data source";
            this.rbOpenSky.AutoSize = true;
            this.rbOpenSky.Location = new System.Drawing.Point(10, 20);
            this.rbOpenSky.Name = "rbOpenSky";
            this.rbOpenSky.Text = "OpenSky";
            this.rbOpenSky.UseVisualStyleBackColor = true;
            this.rbOpenSky.CheckedChanged += new System.EventHandler(this.rBOperations_CheckedChanged);
            this.rbRealTraffic.AutoSize = true;
            this.rbRealTraffic.Location = new System.Drawing.Point(110, 20);
            this.rbRealTraffic.Name = "rbRealTraffic";
            this.rbRealTraffic.Text = "RealTraffic";
            this.rbRealTraffic.UseVisualStyleBackColor = true;
            this.rbRealTraffic.CheckedChanged += new System.EventHandler(this.rBOperations_CheckedChanged);
            this.rbNoDatasource.AutoSize = true;
            this.rbNoDatasource.Checked = true;
            this.rbNoDatasource.Location = new System.Drawing.Point(220, 20);
            this.rbNoDatasource.Name = "rbNoDatasource";
            this.rbNoDatasource.TabStop = true;
            this.rbNoDatasource.Text = "None";
            this.rbNoDatasource.UseVisualStyleBackColor = true;
            this.rbNoDatasource.CheckedChanged += new System.EventHandler(this.rBOperations_CheckedChanged);
            //
            // groupBox3: operation mode, each with its settings button
            //
            this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox3.Controls.Add(this.rbLiveLive);
            this.groupBox3.Controls.Add(this.bLiveSettings);
            this.groupBox3.Controls.Add(this.rbHybridMode);
            this.groupBox3.Controls.Add(this.bHybridSettings);
            this.groupBox3.Controls.Add(this.rbSimAi);
            this.groupBox3.Controls.Add(this.bSimAiSettings);
            this.groupBox3.Location = new System.Drawing.Point(665, 147);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(325, 105);
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Mode";
            this.rbLiveLive.AutoSize = true;
            this.rbLiveLive.Checked = true;
            this.rbLiveLive.Location = new System.Drawing.Point(10, 20);
            this.rbLiveLive.Name = "rbLiveLive";
            this.rbLiveLive.TabStop = true;
            this.rbLiveLive.Text = "Live";
            this.rbLiveLive.UseVisualStyleBackColor = true;
            this.rbLiveLive.CheckedChanged += new System.EventHandler(this.rbLiveLive_CheckedChanged);
            this.bLiveSettings.Location = new System.Drawing.Point(230, 16);
            this.bLiveSettings.Name = "bLiveSettings";
            this.bLiveSettings.Size = new System.Drawing.Size(85, 25);
            this.bLiveSettings.Text = "Settings";
            this.bLiveSettings.UseVisualStyleBackColor = true;
            this.bLiveSettings.Click += new System.EventHandler(this.bLiveSettings_Click);
            this.ttSettings.SetToolTip(this.bLiveSettings, "Live mode settings");
            this.rbHybridMode.AutoSize = true;
            this.rbHybridMode.Location = new System.Drawing.Point(10, 48);
            this.rbHybridMode.Name = "rbHybridMode";
            this.rbHybridMode.Text = "Hybrid";
            this.rbHybridMode.UseVisualStyleBackColor = true;
            this.rbHybridMode.CheckedChanged += new System.EventHandler(this.rbHybridMode_CheckedChanged);
            this.bHybridSettings.Location = new System.Drawing.Point(230, 44);
            this.bHybridSettings.Name = "bHybridSettings";
            this.bHybridSettings.Size = new System.Drawing.Size(85, 25);
            this.bHybridSettings.Text = "Settings";
            this.bHybridSettings.UseVisualStyleBackColor = true;
            this.bHybridSettings.Click += new System.EventHandler(this.bHybridSettings_Click);
            this.ttSettings.SetToolTip(this.bHybridSettings, "Hybrid mode settings");
            this.rbSimAi.AutoSize = true;
            this.rbSimAi.Location = new System.Drawing.Point(10, 76);
            this.rbSimAi.Name = "rbSimAi";
            this.rbSimAi.Text = "SimAI";
            this.rbSimAi.UseVisualStyleBackColor = true;
            this.rbSimAi.CheckedChanged += new System.EventHandler(this.rbSimAi_CheckedChanged);
            this.bSimAiSettings.Location = new System.Drawing.Point(230, 72);
            this.bSimAiSettings.Name = "bSimAiSettings";
            this.bSimAiSettings.Size = new System.Drawing.Size(85, 25);
            this.bSimAiSettings.Text = "Settings";
            this.bSimAiSettings.UseVisualStyleBackColor = true;
            this.bSimAiSettings.Click += new System.EventHandler(this.bSimAiSettings_Click);
            this.ttSettings.SetToolTip(this.bSimAiSettings, "SimAI mode settings");
            //
            // gbDetectRange
            //
            this.gbDetectRange.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.gbDetectRange.Controls.Add(this.trBRange);
            this.gbDetectRange.Location = new System.Drawing.Point(665, 257);
            this.gbDetectRange.Name = "gbDetectRange";
            this.gbDetectRange.Size = new System.Drawing.Size(325, 70);
            this.gbDetectRange.TabStop = false;
            this.gbDetectRange.Text = "Detect range";
            this.trBRange.LargeChange = 10;
            this.trBRange.Location = new System.Drawing.Point(10, 18);
            this.trBRange.Maximum = 300;
            this.trBRange.Minimum = 0;
            this.trBRange.Name = "trBRange";
            this.trBRange.Size = new System.Drawing.Size(305, 45);
            this.trBRange.SmallChange = 5;
            this.trBRange.TickFrequency = 10;
            this.trBRange.Scroll += new System.EventHandler(this.trBRange_Scroll);
            //
            // groupBox4: options
            //
            this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox4.Controls.Add(this.cbRemoveDefault);
            this.groupBox4.Controls.Add(this.cbSuspend);
            this.groupBox4.Controls.Add(this.cbAllowFillIn);
            this.groupBox4.Controls.Add(this.cbAutoRange);
            this.groupBox4.Controls.Add(this.cbLowAltLimit);
            this.groupBox4.Controls.Add(this.cbAutoConnect);
            this.groupBox4.Location = new System.Drawing.Point(665, 332);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(160, 150);
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Options";
            this.cbRemoveDefault.AutoSize = true;
            this.cbRemoveDefault.Location = new System.Drawing.Point(10, 20);
            this.cbRemoveDefault.Name = "cbRemoveDefault";
            this.cbRemoveDefault.Text = "Remove default AI";
            this.cbRemoveDefault.UseVisualStyleBackColor = true;
            this.cbRemoveDefault.Click += new System.EventHandler(this.cbRemoveDefault_Click);
            this.cbSuspend.AutoSize = true;
            this.cbSuspend.Location = new System.Drawing.Point(10, 42);
            this.cbSuspend.Name = "cbSuspend";
            this.cbSuspend.Text = "Suspend list refresh";
            this.cbSuspend.UseVisualStyleBackColor = true;
            this.cbSuspend.Click += new System.EventHandler(this.cbSuspend_Click);
            this.cbAllowFillIn.AutoSize = true;
            this.cbAllowFillIn.Location = new System.Drawing.Point(10, 64);
            this.cbAllowFillIn.Name = "cbAllowFillIn";
            this.cbAllowFillIn.Text = "Artificial fill-in AI";
            this.cbAllowFillIn.UseVisualStyleBackColor = true;
            this.cbAllowFillIn.Click += new System.EventHandler(this.cbAllowFillIn_Click);
            this.cbAutoRange.AutoSize = true;
            this.cbAutoRange.Location = new System.Drawing.Point(10, 86);
            this.cbAutoRange.Name = "cbAutoRange";
            this.cbAutoRange.Text = "Auto range";
            this.cbAutoRange.UseVisualStyleBackColor = true;
            this.cbAutoRange.Click += new System.EventHandler(this.cbAutoRange_Click);
            this.cbLowAltLimit.AutoSize = true;
            this.cbLowAltLimit.Location = new System.Drawing.Point(10, 108);
            this.cbLowAltLimit.Name = "cbLowAltLimit";
            this.cbLowAltLimit.Text = "Lower altitude limit";
            this.cbLowAltLimit.UseVisualStyleBackColor = true;
            this.cbLowAltLimit.Click += new System.EventHandler(this.cbLowAltLimit_Click);
            this.cbAutoConnect.AutoSize = true;
            this.cbAutoConnect.Location = new System.Drawing.Point(10, 128);
            this.cbAutoConnect.Name = "cbAutoConnect";
            this.cbAutoConnect.Text = "Auto connect";
            this.cbAutoConnect.UseVisualStyleBackColor = true;
            this.cbAutoConnect.Click += new System.EventHandler(this.cbAutoConnect_Click);
            //
            // groupBox5: static and offline traffic
            //
            this.groupBox5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox5.Controls.Add(this.cbStaticAc);
            this.groupBox5.Controls.Add(this.nudStaticCount);
            this.groupBox5.Controls.Add(this.label6);
            this.groupBox5.Controls.Add(this.bStaticSettings);
            this.groupBox5.Controls.Add(this.cbHeliMil);
            this.groupBox5.Controls.Add(this.nudMilCount);
            this.groupBox5.Controls.Add(this.lbMilPerc);
            this.groupBox5.Controls.Add(this.bGASettings);
            this.groupBox5.Location = new System.Drawing.Point(830, 332);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(160, 150);
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Offline traffic";
            this.cbStaticAc.AutoSize = true;
            this.cbStaticAc.Location = new System.Drawing.Point(10, 20);
            this.cbStaticAc.Name = "cbStaticAc";
            this.cbStaticAc.Text = "Static aircraft";
            this.cbStaticAc.UseVisualStyleBackColor = true;
            this.cbStaticAc.Click += new System.EventHandler(this.cbStaticAc_Click);
            this.nudStaticCount.Location = new System.Drawing.Point(10, 44);
            this.nudStaticCount.Name = "nudStaticCount";
            this.nudStaticCount.Size = new System.Drawing.Size(50, 20);
            this.nudStaticCount.ValueChanged += new System.EventHandler(this.nudStaticCount_ValueChanged);
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(62, 47);
            this.label6.Name = "label6";
            this.label6.Text = "%";
            this.bStaticSettings.Location = new System.Drawing.Point(85, 41);
            this.bStaticSettings.Name = "bStaticSettings";
            this.bStaticSettings.Size = new System.Drawing.Size(65, 25);
            this.bStaticSettings.Text = "Settings";
            this.bStaticSettings.UseVisualStyleBackColor = true;
            this.bStaticSettings.Click += new System.EventHandler(this.bStaticSettings_Click);
            this.ttSettings.SetToolTip(this.bStaticSettings, "Parking source");
            this.cbHeliMil.AutoSize = true;
            this.cbHeliMil.Location = new System.Drawing.Point(10, 80);
            this.cbHeliMil.Name = "cbHeliMil";
            this.cbHeliMil.Text = "GA, military, helicopters";
            this.cbHeliMil.UseVisualStyleBackColor = true;
            this.cbHeliMil.Click += new System.EventHandler(this.cbHeliMil_Click);
            this.nudMilCount.Location = new System.Drawing.Point(10, 104);
            this.nudMilCount.Name = "nudMilCount";
            this.nudMilCount.Size = new System.Drawing.Size(50, 20);
            this.nudMilCount.ValueChanged += new System.EventHandler(this.nudMilCount_ValueChanged);
            this.lbMilPerc.AutoSize = true;
            this.lbMilPerc.Location = new System.Drawing.Point(62, 107);
            this.lbMilPerc.Name = "lbMilPerc";
            this.lbMilPerc.Text = "%";
            this.bGASettings.Location = new System.Drawing.Point(85, 101);
            this.bGASettings.Name = "bGASettings";
            this.bGASettings.Size = new System.Drawing.Size(65, 25);
            this.bGASettings.Text = "Settings";
            this.bGASettings.UseVisualStyleBackColor = true;
            this.bGASettings.Click += new System.EventHandler(this.bGASettings_Click);
            this.ttSettings.SetToolTip(this.bGASettings, "Offline traffic percentages");
            //
            // groupBox2: weather and time
            //
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.bMetar);
            this.groupBox2.Controls.Add(this.bSetWeather);
            this.groupBox2.Controls.Add(this.cbAutoWeather);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.nudQnH);
            this.groupBox2.Controls.Add(this.bSetTime);
            this.groupBox2.Controls.Add(this.cbAutoTime);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.lbTime);
            this.groupBox2.Location = new System.Drawing.Point(665, 487);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(325, 120);
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Weather and time";
            this.bMetar.Location = new System.Drawing.Point(10, 18);
            this.bMetar.Name = "bMetar";
            this.bMetar.Size = new System.Drawing.Size(75, 25);
            this.bMetar.Text = "METAR";
            this.bMetar.UseVisualStyleBackColor = true;
            this.bMetar.Click += new System.EventHandler(this.bMetar_Click);
            this.bSetWeather.Location = new System.Drawing.Point(90, 18);
            this.bSetWeather.Name = "bSetWeather";
            this.bSetWeather.Size = new System.Drawing.Size(85, 25);
            this.bSetWeather.Text = "Set weather";
            this.bSetWeather.UseVisualStyleBackColor = true;
            this.bSetWeather.Click += new System.EventHandler(this.bSetWeather_Click);
            this.cbAutoWeather.AutoSize = true;
            this.cbAutoWeather.Location = new System.Drawing.Point(185, 22);
            this.cbAutoWeather.Name = "cbAutoWeather";
            this.cbAutoWeather.Text = "Auto weather";
            this.cbAutoWeather.UseVisualStyleBackColor = true;
            this.cbAutoWeather.Click += new System.EventHandler(this.cbAutoWeather_Click);
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 54);
            this.label1.Name = "label1";
            this.label1.Text = "QNH (hPa)";
            this.nudQnH.Location = new System.Drawing.Point(90, 51);
            this.nudQnH.Maximum = new decimal(new int[] { 1100, 0, 0, 0 });
            this.nudQnH.Minimum = new decimal(new int[] { 900, 0, 0, 0 });
            this.nudQnH.Name = "nudQnH";
            this.nudQnH.Size = new System.Drawing.Size(85, 20);
            this.nudQnH.Value = new decimal(new int[] { 1013, 0, 0, 0 });
            this.bSetTime.Location = new System.Drawing.Point(10, 84);
            this.bSetTime.Name = "bSetTime";
            this.bSetTime.Size = new System.Drawing.Size(75, 25);
            this.bSetTime.Text = "Set time";
            this.bSetTime.UseVisualStyleBackColor = true;
            this.bSetTime.Click += new System.EventHandler(this.bSetTime_Click);
            this.cbAutoTime.AutoSize = true;
            this.cbAutoTime.Location = new System.Drawing.Point(90, 88);
            this.cbAutoTime.Name = "cbAutoTime";
            this.cbAutoTime.Text = "Auto time";
            this.cbAutoTime.UseVisualStyleBackColor = true;
            this.cbAutoTime.Click += new System.EventHandler(this.cbAutoTime_Click);
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(185, 54);
            this.label2.Name = "label2";
            this.label2.Text = "UTC / Sim";
            this.lbTime.Location = new System.Drawing.Point(185, 88);
            this.lbTime.Name = "lbTime";
            this.lbTime.Size = new System.Drawing.Size(130, 18);
            this.lbTime.Text = "00:00 / 00:00";
            //
            // buttonClose
            //
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.Location = new System.Drawing.Point(895, 615);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(95, 30);
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.button1_Click);
            //
            // MainDialog
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 655);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.labelTotalFlights);
            this.Controls.Add(this.labelAllFlights);
            this.Controls.Add(this.labelCost);
            this.Controls.Add(this.lbnumbw);
            this.Controls.Add(this.gbMyFlight);
            this.Controls.Add(this.groupBox9);
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.gbDetectRange);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.buttonClose);
            this.MinimumSize = new System.Drawing.Size(1016, 694);
            this.Name = "MainDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BellaRia";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudQnH)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStaticCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMilCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trBRange)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxModelDB)).EndInit();
            this.myFlightContextmenu.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox9.ResumeLayout(false);
            this.gbDetectRange.ResumeLayout(false);
            this.gbDetectRange.PerformLayout();
            this.gbMyFlight.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
