/*
 * Runs a Windows Forms dialog that finds an airport by its typed code, lists its runway names,
 * builds camera observers at that runway's points, and lets the user nudge the selected observer's
 * position, altitude, field of view and aspect ratio. Each adjustment changes the Observer held in
 * cbCameras and then raises an event carrying that object, if anyone has subscribed. Observers
 * passed to the constructor fill the camera list first. New ones are raised through
 * OnCreateObservers and then appended. Saving, deleting and the saved-state check go through the
 * shared Definitions instance, and the two tracking buttons only raise events that take no
 * arguments.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.ComponentModel;

namespace BellaRia.RunwayCam
{
    public class RunwayCameras : System.Windows.Forms.Form
    {
        /// <summary>
        /// These delegate types shape the events below. Position and field-of-view handlers receive
        /// the already-changed Observer, not the old and new values.
        /// </summary>
        public delegate void CreateObsDelegate(List<Observer> _args);
        public delegate void ObsFovDelegate(Observer _args);
        public delegate void ObsPositionDelegate(Observer _args);
        public delegate void ObsSelected(Observer _args);
        public delegate void ResetObsTracking();
        public delegate void OffsetObsTracking();
        /// <summary>
        /// Every raise site checks for null first, so none of these events needs a subscriber.
        /// Handlers run on the UI thread inside the click or wheel handler that caused them.
        /// </summary>
        public event CreateObsDelegate OnCreateObservers;
        public event ObsFovDelegate OnObsFovChange;
        public event ObsSelected OnObsSelected;
        public event ObsPositionDelegate OnObsPositionChange;
        public event ResetObsTracking OnResetObsTracking;
        public event OffsetObsTracking OnOffsetObsTracking;
        /// <summary>
        /// The shared Definitions instance serves the runway and airport lookups and the observer
        /// save, delete and saved-state calls.
        /// </summary>
        Definitions profile = Definitions.Instance;
        /// <summary>
        /// Set on each ICAO lookup. It becomes null when the typed code is not found, which blocks
        /// camera creation.
        /// </summary>
        Database.AirportInformation currentAirport;
        /// <summary>
        /// Holds all runway points of the current airport. Several points can share one
        /// Description, and that shared name is what cbRunways lists and bCreateObs_Click filters
        /// on.
        /// </summary>
        List<GeoLocation> currentRunways;
        /// <summary>
        /// Upper bound on an observer's foV in bZoomIn_Click; bZoomOut_Click uses a fixed lower
        /// bound of 1.
        /// </summary>
        static double maxZoom = 80;
        /// <summary>
        /// existingObs must not be null, because the foreach would throw. Selecting index 0 here
        /// fires cbCameras_SelectedIndexChanged before any caller can subscribe, so the event it
        /// raises reaches no handler.
        /// </summary>
        public RunwayCameras(List<Observer> existingObs)
        {
            InitializeComponent();
            foreach (var item in existingObs)
            {
                cbCameras.Items.Add(item);
            }
            if (cbCameras.Items.Count > 0)
            {
                cbCameras.SelectedIndex = 0;
            }
            // MouseWheel is not wired in InitializeComponent, so the wheel handlers for the arrows
            // and the plus/minus buttons are attached here.
            pbLeft.MouseWheel += new MouseEventHandler(this.PbLeft_MouseWheel);
            pbRight.MouseWheel += new MouseEventHandler(this.PbRight_MouseWheel);
            pbUp.MouseWheel += new MouseEventHandler(this.PbUp_MouseWheel);
            pbDown.MouseWheel += new MouseEventHandler(this.PbDown_MouseWheel);
            bAltDown.MouseWheel += new MouseEventHandler(this.BAltDown_MouseWheel);
            bAltUp.MouseWheel += new MouseEventHandler(this.BAltUp_MouseWheel);
            bZoomIn.MouseWheel += new MouseEventHandler(this.BZoomIn_MouseWheel);
            bZoomOut.MouseWheel += new MouseEventHandler(this.BZoomOut_MouseWheel);
        }


        #region ui methods
        /// <summary>
        /// tbIcao allows at most four upper-case characters, so a lookup runs at three and again at
        /// four characters. Typing "EGLL" queries "EGL" and then "EGLL". Shorter text changes
        /// nothing.
        /// </summary>
        private void tbIcao_TextChanged(object sender, EventArgs e)
        {
            if (tbIcao.Text != null && tbIcao.Text.Length >= 3)
            {
                currentAirport = profile.rwDB.GetAirport(tbIcao.Text);
                if (currentAirport != null)
                {
                    // The runway list is only cleared and refilled when an airport is found. A
                    // miss leaves the previous airport's runways shown and currentRunways
                    // unchanged.
                    tbApName.Text = profile.GetAirportDescriptionForIcao(tbIcao.Text);
                    cbRunways.Items.Clear();
                    currentRunways = profile.rwDB.GetRunwayPointsForAirport(currentAirport.icao);

                    if (currentRunways != null)
                    {
                        foreach (GeoLocation rw in currentRunways)
                        {
                            // Runway points with the same Description show up as a single entry.
                            if (!cbRunways.Items.Contains(rw.Description))
                            {
                                cbRunways.Items.Add(rw.Description);
                            }                            
                        }
                        if (cbRunways.Items.Count > 0)
                        {
                            cbRunways.SelectedIndex = 0;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds observers for the selected runway name: one per matching point, plus two points
        /// at the runway's midpoint when there are at least two.
        /// </summary>
        private void bCreateObs_Click(object sender, EventArgs e)
        {
            // An unknown code leaves currentAirport null while the last airport's runways stay listed.
            if (currentAirport != null && currentRunways != null && cbRunways.SelectedItem != null)
            {
                //filter the points
                List<GeoLocation> filteredPoints = new List<GeoLocation>();
                foreach (GeoLocation p in currentRunways)
                {
                    // Description is compared to the selected object by value, because the combo
                    // box items are the same description strings added in tbIcao_TextChanged.
                    if (p.Description != null && p.Description.Equals(cbRunways.SelectedItem))
                    {
                        filteredPoints.Add(p);
                    }
                }

                string prependLabel = "";
                //two points, create central ones
                if (filteredPoints.Count > 1)
                {
                    // The bearing runs from the first matching point to the second, so the list
                    // order from GetRunwayPointsForAirport decides the runway axis.
                    double heading = GeoCalc.degreeBearing(filteredPoints[0], filteredPoints[1]);
                    foreach (GeoLocation p in filteredPoints)
                    {
                        // All filtered points share the selected description. prependLabel
                        // therefore becomes that name if any point's Heading lies within 45
                        // degrees of the axis, and stays empty otherwise.
                        if (Math.Abs(GeoCalc.GetAngleBetween(p.Heading, heading)) < 45)
                        {
                            prependLabel = p.Description;
                            break;
                        }
                    }
                    // The runway length in feet is converted to nautical miles, because
                    // FindPointAtDistanceFrom is given distances divided by NmInFeet. Half that
                    // distance along the axis from the first point gives the center.
                    double totalRunwayLengthNM = GeoCalc.distanceFeet(filteredPoints[0], filteredPoints[1]) / Definitions.NmInFeet;
                    GeoLocation center = GeoCalc.FindPointAtDistanceFrom(filteredPoints[0], heading, totalRunwayLengthNM / 2);
                    // Perpendicular to the axis, wrapped into 0–360. For an axis of 300, this
                    // gives 390, which wraps to 30. Adding 180 then gives 210 for the other side.
                    double dirHeading = heading + 90;
                    if (dirHeading >= 360)
                    {
                        dirHeading -= 360;
                    }
                    // The offset is 150 feet, converted to nautical miles. This point on the
                    // heading+90 side is stored third in the list.
                    GeoLocation leftPoint = GeoCalc.FindPointAtDistanceFrom(center, dirHeading, 150 / Definitions.NmInFeet);
                    filteredPoints.Add(leftPoint);
                    dirHeading += 180;
                    if (dirHeading >= 360)
                    {
                        dirHeading -= 360;
                    }
                    GeoLocation rightPoint = GeoCalc.FindPointAtDistanceFrom(center, dirHeading, 150 / Definitions.NmInFeet);
                    filteredPoints.Add(rightPoint);
                }
                List<Observer> observers = new List<Observer>();
                // Labels follow list position. Positions 1 and 2 are the two matched points, 3 and
                // 4 the side points. For runway "09" at "EGLL" with a matching heading, the labels
                // are "EGLL 09_THR_09", "EGLL 09_THR_27", "EGLL 09_MID_L" and "EGLL 09_MID_R". A
                // fifth or later point gets no suffix. A single matching point yields one observer
                // and no side points.
                for (int i = 1; i <= filteredPoints.Count; i++)
                {
                    string obsLabel = currentAirport.icao + " " + cbRunways.SelectedItem.ToString();
                    switch (i)
                    {
                        case 1:
                            obsLabel += "_THR_" + prependLabel;
                            break;
                        case 2:
                            obsLabel += "_THR_" + ReverseLabel(prependLabel);
                            break;
                        case 3:
                            obsLabel += "_MID_L";
                            break;
                        case 4:
                            obsLabel += "_MID_R";
                            break;
                    }
                    Observer obs = new Observer(obsLabel, filteredPoints[i - 1]);
                    observers.Add(obs);
                }
                if (observers.Count > 0)
                {
                    if (OnCreateObservers != null)
                    {
                        // Subscribers receive the new observers before they appear in cbCameras.
                        OnCreateObservers(observers);
                    }
                    foreach (Observer o in observers)
                    {
                        // An observer the combo box already reports as contained is not added
                        // again.
                        if (!cbCameras.Items.Contains(o))
                        {
                            cbCameras.Items.Add(o);
                        }
                    }
                    // An existing selection is kept. Index 0 is chosen only when nothing is
                    // selected, which also fires cbCameras_SelectedIndexChanged.
                    if (cbCameras.Items.Count > 0 && cbCameras.SelectedItem == null)
                    {
                        cbCameras.SelectedIndex = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Turns a runway designator into its opposite end: leading digits plus 18, wrapped past
        /// 36, with L and R swapped. "09L" becomes "27R". "27" gives 45, which wraps to 9, and
        /// returns "9" without a leading zero. Text with no leading digits, including an empty
        /// string, comes back unchanged.
        /// </summary>
        private string ReverseLabel(string label)
        {
            string prefix = new string(label
                                .TakeWhile(c => Char.IsDigit(c))
                                .ToArray());
            if (prefix.Length == 0)
            {
                return label;
            }
            string suffix = "";
            if (prefix.Length < label.Length)
            {
                suffix = label.Substring(prefix.Length);
            }
            int numPart = Int32.Parse(prefix);
            numPart += 18;
            if (numPart > 36)
            {
                numPart -= 36;
            }
            // "L" and "R" swap; "C" and any other suffix stay as they are.
            if (suffix.Length > 0)
            {
                if (suffix.Equals("L"))
                {
                    suffix = "R";
                }
                else if (suffix.Equals("R"))
                {
                    suffix = "L";
                }
            }
            // The number is written without padding, so results below 10 have one digit.
            return numPart + suffix;
        }
        private void bClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Each arrow passes an angle relative to the observer's own Heading: 0 forward, 90 right,
        /// 180 back, 270 left.
        /// </summary>
        private void pbUp_Click(object sender, EventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                ShiftPosition((Observer)cbCameras.SelectedItem, 0);
            }
        }

        private void pbRight_Click(object sender, EventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                ShiftPosition((Observer)cbCameras.SelectedItem, 90);
            }
        }

        private void pbDown_Click(object sender, EventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                ShiftPosition((Observer)cbCameras.SelectedItem, 180);
            }
        }

        private void pbLeft_Click(object sender, EventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                ShiftPosition((Observer)cbCameras.SelectedItem, 270);
            }
        }

        /// <summary>
        /// Both vertical arrows treat the wheel the same way: a positive Delta steps forward and
        /// any other Delta steps back.
        /// </summary>
        private void PbDown_MouseWheel(object sender, MouseEventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                if (e.Delta > 0)
                {
                    ShiftPosition((Observer)cbCameras.SelectedItem, 0);
                }
                else
                {
                    ShiftPosition((Observer)cbCameras.SelectedItem, 180);
                }
            }
        }

        private void PbUp_MouseWheel(object sender, MouseEventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                if (e.Delta > 0)
                {
                    ShiftPosition((Observer)cbCameras.SelectedItem, 0);
                }
                else
                {
                    ShiftPosition((Observer)cbCameras.SelectedItem, 180);
                }
            }
        }

        /// <summary>
        /// Both horizontal arrows share one mapping: a positive Delta steps to the 90 side, and any
        /// other Delta to the 270 side.
        /// </summary>
        private void PbRight_MouseWheel(object sender, MouseEventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                if (e.Delta > 0)
                {
                    ShiftPosition((Observer)cbCameras.SelectedItem, 90);
                }
                else
                {
                    ShiftPosition((Observer)cbCameras.SelectedItem, 270);
                }
            }
        }

        private void PbLeft_MouseWheel(object sender, MouseEventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                if (e.Delta > 0)
                {
                    ShiftPosition((Observer)cbCameras.SelectedItem, 90);
                }
                else
                {
                    ShiftPosition((Observer)cbCameras.SelectedItem, 270);
                }
            }
        }

        /// <summary>
        /// Moves the observer 10 feet along its Heading plus the given direction, then reports the
        /// new location. With Heading 200 and direction 270, the sum of 470 wraps to 110. A single
        /// subtraction is enough while Heading plus direction stays below 720.
        /// </summary>
        private void ShiftPosition(Observer obs, double direction)
        {
            double heading = obs.ownLoc.Heading + direction;
            if (heading >= 360)
            {
                heading -= 360;
            }
            // ownLoc is replaced by the point FindPointAtDistanceFrom returns, not edited in
            // place.
            obs.ownLoc = GeoCalc.FindPointAtDistanceFrom(obs.ownLoc, heading, 10.0 / Definitions.NmInFeet);
            if (OnObsPositionChange != null)
            {
                OnObsPositionChange(obs);
            }
        }

        /// <summary>
        /// Raises foV in steps of 0.5 while it is below maxZoom. At or above 80 it is pinned to 80.
        /// The change event is raised even when the value did not change.
        /// </summary>
        private void bZoomIn_Click(object sender, EventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                if (((Observer)cbCameras.SelectedItem).foV < maxZoom)
                {
                    ((Observer)cbCameras.SelectedItem).foV += 0.5;
                }
                else
                {
                    ((Observer)cbCameras.SelectedItem).foV = maxZoom;
                }
                if (OnObsFovChange != null)
                {
                    OnObsFovChange((Observer)cbCameras.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Lowers foV in steps of 0.5 while it is above 1; at or below 1 it is set to exactly 1.
        /// </summary>
        private void bZoomOut_Click(object sender, EventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                if (((Observer)cbCameras.SelectedItem).foV > 1)
                {
                    ((Observer)cbCameras.SelectedItem).foV -= 0.5;
                }
                else
                {
                    ((Observer)cbCameras.SelectedItem).foV = 1;
                }
                if (OnObsFovChange != null)
                {
                    OnObsFovChange((Observer)cbCameras.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Altitude drops by one only while it is above 1. At 1 or below, nothing changes and no
        /// event is raised.
        /// </summary>
        private void bAltDown_Click(object sender, EventArgs e)
        {
            if (cbCameras.SelectedItem != null && ((Observer)cbCameras.SelectedItem).ownLoc.Altitude > 1)
            {
                ((Observer)cbCameras.SelectedItem).ownLoc.Altitude--;
                if (OnObsPositionChange != null)
                {
                    OnObsPositionChange((Observer)cbCameras.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Altitude has no upper bound here.
        /// </summary>
        private void bAltUp_Click(object sender, EventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                ((Observer)cbCameras.SelectedItem).ownLoc.Altitude++;
                if (OnObsPositionChange != null)
                {
                    OnObsPositionChange((Observer)cbCameras.SelectedItem);
                }
            }
        }
        /// <summary>
        /// Both zoom buttons share one wheel mapping: a negative Delta calls the zoom-in handler
        /// and anything else calls zoom-out. The null arguments are fine because neither handler
        /// reads them.
        /// </summary>
        private void BZoomOut_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta < 0)
            {
                bZoomIn_Click(null, null);
            }
            else
            {
                bZoomOut_Click(null, null);
            }
        }

        private void BZoomIn_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta < 0)
            {
                bZoomIn_Click(null, null);
            }
            else
            {
                bZoomOut_Click(null, null);
            }
        }

        /// <summary>
        /// On both altitude buttons, a positive Delta raises altitude and any other Delta lowers
        /// it, subject to the floor in bAltDown_Click.
        /// </summary>
        private void BAltUp_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta > 0)
            {
                bAltUp_Click(null, null);
            }
            else
            {
                bAltDown_Click(null, null);
            }
        }

        private void BAltDown_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta > 0)
            {
                bAltUp_Click(null, null);
            }
            else
            {
                bAltDown_Click(null, null);
            }
        }

        /// <summary>
        /// The remove button's enabled state and the save button's caption are only refreshed in
        /// cbCameras_SelectedIndexChanged, not after a save or delete.
        /// </summary>
        private void bRemoveFromDB_Click(object sender, EventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                profile.DeleteObserver((Observer)cbCameras.SelectedItem);
            }
        }

        private void bAddToDb_Click(object sender, EventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                profile.SaveObserver((Observer)cbCameras.SelectedItem);
            }
        }

        /// <summary>
        /// Setting the two aspect controls fires their ValueChanged handlers, which write the value
        /// back and raise OnObsFovChange whenever the value differs. The values must fit the
        /// controls' range of 1 to the default maximum of 100, or the assignment throws.
        /// </summary>
        private void cbCameras_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                if (profile.IsObserverSaved((Observer)cbCameras.SelectedItem))
                {
                    bRemoveFromDB.Enabled = true;
                    bAddToDb.Text = "Update in LLTX Database";
                }
                else
                {
                    bRemoveFromDB.Enabled = false;
                    bAddToDb.Text = "Save to LLTX Database";
                }
                nudHaspect.Value = Convert.ToDecimal(((Observer)cbCameras.SelectedItem).hAspect);
                nudVaspect.Value = Convert.ToDecimal(((Observer)cbCameras.SelectedItem).vAspect);
                if (OnObsSelected != null)
                {
                    OnObsSelected((Observer)cbCameras.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Both aspect controls are read-only, so only the spin arrows and
        /// cbCameras_SelectedIndexChanged change their values.
        /// </summary>
        private void nudHaspect_ValueChanged(object sender, EventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                ((Observer)cbCameras.SelectedItem).hAspect = Convert.ToDouble(nudHaspect.Value);
                if (OnObsFovChange != null)
                {
                    OnObsFovChange((Observer)cbCameras.SelectedItem);
                }
            }
        }

        private void nudVaspect_ValueChanged(object sender, EventArgs e)
        {
            if (cbCameras.SelectedItem != null)
            {
                ((Observer)cbCameras.SelectedItem).vAspect = Convert.ToDouble(nudVaspect.Value);
                if (OnObsFovChange != null)
                {
                    OnObsFovChange((Observer)cbCameras.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Neither tracking event carries an observer, so subscribers must decide which camera is
        /// affected.
        /// </summary>
        private void bResetTrack_Click(object sender, EventArgs e)
        {
            if (OnResetObsTracking != null)
            {
                OnResetObsTracking();
            }
        }

        private void bOffsetTrack_Click(object sender, EventArgs e)
        {
            if (OnOffsetObsTracking != null)
            {
                OnOffsetObsTracking();
            }
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TextBox tbIcao;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbApName;
        private System.Windows.Forms.ComboBox cbRunways;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button bCreateObs;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button bClose;
        private System.Windows.Forms.GroupBox groupBox2;
        /// <summary>
        /// Items are Observer objects, shown by their ToString. Every handler casts SelectedItem
        /// back to Observer.
        /// </summary>
        private System.Windows.Forms.ComboBox cbCameras;
        private System.Windows.Forms.PictureBox pbLeft;
        private System.Windows.Forms.PictureBox pbDown;
        private System.Windows.Forms.PictureBox pbUp;
        private System.Windows.Forms.PictureBox pbRight;
        private System.Windows.Forms.GroupBox gbAlt;
        private System.Windows.Forms.GroupBox gbZoom;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button bAltDown;
        private System.Windows.Forms.Button bAltUp;
        private System.Windows.Forms.Button bZoomIn;
        private System.Windows.Forms.Button bZoomOut;
        private System.Windows.Forms.Button bRemoveFromDB;
        private System.Windows.Forms.Button bAddToDb;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Designer defaults set the aspect controls to 16 and 9, with a minimum of 1.
        /// </summary>
        private System.Windows.Forms.NumericUpDown nudHaspect;
        private System.Windows.Forms.NumericUpDown nudVaspect;
        private System.Windows.Forms.Button bResetTrack;
        private System.Windows.Forms.Button bOffsetTrack;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            // Only the components container is disposed here. The controls themselves are released
            // by the base Form disposal.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunwayCameras));
            this.tbIcao = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbApName = new System.Windows.Forms.TextBox();
            this.cbRunways = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.bCreateObs = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.bClose = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.nudHaspect = new System.Windows.Forms.NumericUpDown();
            this.nudVaspect = new System.Windows.Forms.NumericUpDown();
            this.bRemoveFromDB = new System.Windows.Forms.Button();
            this.bAddToDb = new System.Windows.Forms.Button();
            this.gbAlt = new System.Windows.Forms.GroupBox();
            this.bAltDown = new System.Windows.Forms.Button();
            this.bAltUp = new System.Windows.Forms.Button();
            this.gbZoom = new System.Windows.Forms.GroupBox();
            this.bZoomIn = new System.Windows.Forms.Button();
            this.bZoomOut = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.pbUp = new System.Windows.Forms.PictureBox();
            this.pbLeft = new System.Windows.Forms.PictureBox();
            this.pbDown = new System.Windows.Forms.PictureBox();
            this.pbRight = new System.Windows.Forms.PictureBox();
            this.cbCameras = new System.Windows.Forms.ComboBox();
            this.bResetTrack = new System.Windows.Forms.Button();
            this.bOffsetTrack = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudHaspect)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudVaspect)).BeginInit();
            this.gbAlt.SuspendLayout();
            this.gbZoom.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbUp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbRight)).BeginInit();
            this.SuspendLayout();
            // 
            // tbIcao
            // 
            this.tbIcao.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.tbIcao.Location = new System.Drawing.Point(121, 19);
            this.tbIcao.MaxLength = 4;
            this.tbIcao.Name = "tbIcao";
            this.tbIcao.Size = new System.Drawing.Size(89, 20);
            this.tbIcao.TabIndex = 0;
            this.tbIcao.TextChanged += new System.EventHandler(this.tbIcao_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(45, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Type in ICAO";
            // 
            // tbApName
            // 
            this.tbApName.Location = new System.Drawing.Point(12, 45);
            this.tbApName.Name = "tbApName";
            this.tbApName.ReadOnly = true;
            this.tbApName.Size = new System.Drawing.Size(286, 20);
            this.tbApName.TabIndex = 3;
            // 
            // cbRunways
            // 
            this.cbRunways.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRunways.FormattingEnabled = true;
            this.cbRunways.Location = new System.Drawing.Point(142, 71);
            this.cbRunways.Name = "cbRunways";
            this.cbRunways.Size = new System.Drawing.Size(105, 21);
            this.cbRunways.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(62, 74);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(74, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Select runway";
            // 
            // bCreateObs
            // 
            this.bCreateObs.Location = new System.Drawing.Point(110, 105);
            this.bCreateObs.Name = "bCreateObs";
            this.bCreateObs.Size = new System.Drawing.Size(82, 35);
            this.bCreateObs.TabIndex = 7;
            this.bCreateObs.Text = "Create cameras";
            this.bCreateObs.UseVisualStyleBackColor = true;
            this.bCreateObs.Click += new System.EventHandler(this.bCreateObs_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tbIcao);
            this.groupBox1.Controls.Add(this.bCreateObs);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.tbApName);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cbRunways);
            this.groupBox1.Location = new System.Drawing.Point(5, 11);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(317, 155);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Create runway cameras";
            // 
            // bClose
            // 
            this.bClose.Location = new System.Drawing.Point(240, 392);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(82, 35);
            this.bClose.TabIndex = 11;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.groupBox6);
            this.groupBox2.Controls.Add(this.bRemoveFromDB);
            this.groupBox2.Controls.Add(this.bAddToDb);
            this.groupBox2.Controls.Add(this.gbAlt);
            this.groupBox2.Controls.Add(this.gbZoom);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.groupBox3);
            this.groupBox2.Controls.Add(this.cbCameras);
            this.groupBox2.Location = new System.Drawing.Point(5, 174);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(317, 212);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Change Camera Parameters";
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.label5);
            this.groupBox6.Controls.Add(this.label3);
            this.groupBox6.Controls.Add(this.nudHaspect);
            this.groupBox6.Controls.Add(this.nudVaspect);
            this.groupBox6.Location = new System.Drawing.Point(100, 62);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(77, 103);
            this.groupBox6.TabIndex = 19;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Aspect ratio";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(13, 66);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(14, 13);
            this.label5.TabIndex = 16;
            this.label5.Text = "V";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 31);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(15, 13);
            this.label3.TabIndex = 15;
            this.label3.Text = "H";
            // 
            // nudHaspect
            // 
            this.nudHaspect.Location = new System.Drawing.Point(34, 29);
            this.nudHaspect.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudHaspect.Name = "nudHaspect";
            this.nudHaspect.ReadOnly = true;
            this.nudHaspect.Size = new System.Drawing.Size(37, 20);
            this.nudHaspect.TabIndex = 1;
            this.nudHaspect.Value = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this.nudHaspect.ValueChanged += new System.EventHandler(this.nudHaspect_ValueChanged);
            // 
            // nudVaspect
            // 
            this.nudVaspect.Location = new System.Drawing.Point(34, 64);
            this.nudVaspect.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudVaspect.Name = "nudVaspect";
            this.nudVaspect.ReadOnly = true;
            this.nudVaspect.Size = new System.Drawing.Size(37, 20);
            this.nudVaspect.TabIndex = 0;
            this.nudVaspect.Value = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.nudVaspect.ValueChanged += new System.EventHandler(this.nudVaspect_ValueChanged);
            // 
            // bRemoveFromDB
            // 
            this.bRemoveFromDB.Location = new System.Drawing.Point(48, 171);
            this.bRemoveFromDB.Name = "bRemoveFromDB";
            this.bRemoveFromDB.Size = new System.Drawing.Size(101, 35);
            this.bRemoveFromDB.TabIndex = 18;
            this.bRemoveFromDB.Text = "Remove From LLTX Database";
            this.bRemoveFromDB.UseVisualStyleBackColor = true;
            this.bRemoveFromDB.Click += new System.EventHandler(this.bRemoveFromDB_Click);
            // 
            // bAddToDb
            // 
            this.bAddToDb.Location = new System.Drawing.Point(170, 171);
            this.bAddToDb.Name = "bAddToDb";
            this.bAddToDb.Size = new System.Drawing.Size(101, 35);
            this.bAddToDb.TabIndex = 17;
            this.bAddToDb.Text = "Save to LLTX Database";
            this.bAddToDb.UseVisualStyleBackColor = true;
            this.bAddToDb.Click += new System.EventHandler(this.bAddToDb_Click);
            // 
            // gbAlt
            // 
            this.gbAlt.Controls.Add(this.bAltDown);
            this.gbAlt.Controls.Add(this.bAltUp);
            this.gbAlt.Location = new System.Drawing.Point(6, 117);
            this.gbAlt.Name = "gbAlt";
            this.gbAlt.Size = new System.Drawing.Size(87, 48);
            this.gbAlt.TabIndex = 16;
            this.gbAlt.TabStop = false;
            this.gbAlt.Text = "Shift Altitude";
            // 
            // bAltDown
            // 
            this.bAltDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bAltDown.Location = new System.Drawing.Point(6, 15);
            this.bAltDown.Name = "bAltDown";
            this.bAltDown.Size = new System.Drawing.Size(29, 27);
            this.bAltDown.TabIndex = 1;
            this.bAltDown.Text = "-";
            this.bAltDown.UseVisualStyleBackColor = true;
            this.bAltDown.Click += new System.EventHandler(this.bAltDown_Click);
            // 
            // bAltUp
            // 
            this.bAltUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bAltUp.Location = new System.Drawing.Point(49, 15);
            this.bAltUp.Name = "bAltUp";
            this.bAltUp.Size = new System.Drawing.Size(29, 27);
            this.bAltUp.TabIndex = 0;
            this.bAltUp.Text = "+";
            this.bAltUp.UseVisualStyleBackColor = true;
            this.bAltUp.Click += new System.EventHandler(this.bAltUp_Click);
            // 
            // gbZoom
            // 
            this.gbZoom.Controls.Add(this.bZoomIn);
            this.gbZoom.Controls.Add(this.bZoomOut);
            this.gbZoom.Location = new System.Drawing.Point(6, 62);
            this.gbZoom.Name = "gbZoom";
            this.gbZoom.Size = new System.Drawing.Size(88, 49);
            this.gbZoom.TabIndex = 15;
            this.gbZoom.TabStop = false;
            this.gbZoom.Text = "Zoom";
            // 
            // bZoomIn
            // 
            this.bZoomIn.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bZoomIn.Location = new System.Drawing.Point(6, 16);
            this.bZoomIn.Name = "bZoomIn";
            this.bZoomIn.Size = new System.Drawing.Size(29, 27);
            this.bZoomIn.TabIndex = 3;
            this.bZoomIn.Text = "-";
            this.bZoomIn.UseVisualStyleBackColor = true;
            this.bZoomIn.Click += new System.EventHandler(this.bZoomIn_Click);
            // 
            // bZoomOut
            // 
            this.bZoomOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bZoomOut.Location = new System.Drawing.Point(50, 16);
            this.bZoomOut.Name = "bZoomOut";
            this.bZoomOut.Size = new System.Drawing.Size(29, 27);
            this.bZoomOut.TabIndex = 2;
            this.bZoomOut.Text = "+";
            this.bZoomOut.UseVisualStyleBackColor = true;
            this.bZoomOut.Click += new System.EventHandler(this.bZoomOut_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 32);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(75, 13);
            this.label4.TabIndex = 14;
            this.label4.Text = "Select camera";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.pbUp);
            this.groupBox3.Controls.Add(this.pbLeft);
            this.groupBox3.Controls.Add(this.pbDown);
            this.groupBox3.Controls.Add(this.pbRight);
            this.groupBox3.Location = new System.Drawing.Point(183, 62);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(128, 103);
            this.groupBox3.TabIndex = 13;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Shift position";
            // 
            // pbUp
            // 
            this.pbUp.Image = global::BellaRia.Properties.Resources.Arrow_up;
            this.pbUp.Location = new System.Drawing.Point(47, 19);
            this.pbUp.Name = "pbUp";
            this.pbUp.Size = new System.Drawing.Size(34, 28);
            this.pbUp.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbUp.TabIndex = 10;
            this.pbUp.TabStop = false;
            this.pbUp.Click += new System.EventHandler(this.pbUp_Click);
            // 
            // pbLeft
            // 
            this.pbLeft.Image = global::BellaRia.Properties.Resources.Arrow_left;
            this.pbLeft.Location = new System.Drawing.Point(19, 41);
            this.pbLeft.Name = "pbLeft";
            this.pbLeft.Size = new System.Drawing.Size(34, 28);
            this.pbLeft.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbLeft.TabIndex = 8;
            this.pbLeft.TabStop = false;
            this.pbLeft.Click += new System.EventHandler(this.pbLeft_Click);
            // 
            // pbDown
            // 
            this.pbDown.Image = global::BellaRia.Properties.Resources.Arrow_down;
            this.pbDown.Location = new System.Drawing.Point(47, 64);
            this.pbDown.Name = "pbDown";
            this.pbDown.Size = new System.Drawing.Size(34, 28);
            this.pbDown.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbDown.TabIndex = 11;
            this.pbDown.TabStop = false;
            this.pbDown.Click += new System.EventHandler(this.pbDown_Click);
            // 
            // pbRight
            // 
            this.pbRight.Image = global::BellaRia.Properties.Resources.Arrow_right;
            this.pbRight.Location = new System.Drawing.Point(76, 41);
            this.pbRight.Name = "pbRight";
            this.pbRight.Size = new System.Drawing.Size(34, 28);
            this.pbRight.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbRight.TabIndex = 9;
            this.pbRight.TabStop = false;
            this.pbRight.Click += new System.EventHandler(this.pbRight_Click);
            // 
            // cbCameras
            // 
            this.cbCameras.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCameras.FormattingEnabled = true;
            this.cbCameras.Location = new System.Drawing.Point(88, 29);
            this.cbCameras.Name = "cbCameras";
            this.cbCameras.Size = new System.Drawing.Size(141, 21);
            this.cbCameras.TabIndex = 5;
            this.cbCameras.SelectedIndexChanged += new System.EventHandler(this.cbCameras_SelectedIndexChanged);
            // 
            // bResetTrack
            // 
            this.bResetTrack.Location = new System.Drawing.Point(5, 392);
            this.bResetTrack.Name = "bResetTrack";
            this.bResetTrack.Size = new System.Drawing.Size(82, 35);
            this.bResetTrack.TabIndex = 13;
            this.bResetTrack.Text = "Reset Tracking";
            this.bResetTrack.UseVisualStyleBackColor = true;
            this.bResetTrack.Click += new System.EventHandler(this.bResetTrack_Click);
            // 
            // bOffsetTrack
            // 
            this.bOffsetTrack.Location = new System.Drawing.Point(100, 392);
            this.bOffsetTrack.Name = "bOffsetTrack";
            this.bOffsetTrack.Size = new System.Drawing.Size(82, 35);
            this.bOffsetTrack.TabIndex = 14;
            this.bOffsetTrack.Text = "Offset Tracking";
            this.bOffsetTrack.UseVisualStyleBackColor = true;
            this.bOffsetTrack.Click += new System.EventHandler(this.bOffsetTrack_Click);
            // 
            // RunwayCameras
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(329, 434);
            this.Controls.Add(this.bOffsetTrack);
            this.Controls.Add(this.bResetTrack);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "RunwayCameras";
            this.Text = "Runway Cameras";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudHaspect)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudVaspect)).EndInit();
            this.gbAlt.ResumeLayout(false);
            this.gbZoom.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbUp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbRight)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
