namespace BellaRia.UserAdjustment
{
    partial class AdjustEngineEffect
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdjustEngineEffect));
            this.label2 = new System.Windows.Forms.Label();
            this.nudUD = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.nudFB = new System.Windows.Forms.NumericUpDown();
            this.bApply = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.nudLR = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.nudUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudFB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudLR)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(28, 14);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Up/Down";
            // 
            // nudUD
            // 
            this.nudUD.DecimalPlaces = 2;
            this.nudUD.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.nudUD.Location = new System.Drawing.Point(132, 12);
            this.nudUD.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.nudUD.Name = "nudUD";
            this.nudUD.Size = new System.Drawing.Size(51, 20);
            this.nudUD.TabIndex = 2;
            this.nudUD.ValueChanged += new System.EventHandler(this.nud_ValueChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(28, 40);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(98, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Forward/Backward";
            // 
            // nudFB
            // 
            this.nudFB.DecimalPlaces = 2;
            this.nudFB.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.nudFB.Location = new System.Drawing.Point(132, 38);
            this.nudFB.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.nudFB.Name = "nudFB";
            this.nudFB.Size = new System.Drawing.Size(51, 20);
            this.nudFB.TabIndex = 4;
            this.nudFB.ValueChanged += new System.EventHandler(this.nud_ValueChanged);
            // 
            // bApply
            // 
            this.bApply.Location = new System.Drawing.Point(139, 103);
            this.bApply.Name = "bApply";
            this.bApply.Size = new System.Drawing.Size(75, 23);
            this.bApply.TabIndex = 8;
            this.bApply.Text = "Apply";
            this.bApply.UseVisualStyleBackColor = true;
            this.bApply.Click += new System.EventHandler(this.bApply_Click);
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(7, 103);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 9;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(28, 66);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "Left/Right";
            // 
            // nudLR
            // 
            this.nudLR.DecimalPlaces = 2;
            this.nudLR.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.nudLR.Location = new System.Drawing.Point(132, 64);
            this.nudLR.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.nudLR.Name = "nudLR";
            this.nudLR.Size = new System.Drawing.Size(51, 20);
            this.nudLR.TabIndex = 10;
            this.nudLR.ValueChanged += new System.EventHandler(this.nud_ValueChanged);
            // 
            // AdjustEngineEffect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(226, 138);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.nudLR);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bApply);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.nudFB);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.nudUD);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AdjustEngineEffect";
            this.Text = "Adjust engine effect";
            ((System.ComponentModel.ISupportInitialize)(this.nudUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudFB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudLR)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown nudUD;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown nudFB;
        private System.Windows.Forms.Button bApply;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown nudLR;
    }
}
