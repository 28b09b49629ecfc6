/*
 * Displays a two-button choice over a background picture. The exit button closes the form with
 * DialogResult.Abort and the keep-on button closes it with DialogResult.Ignore, so a caller can
 * tell the two apart. Mouse enter and leave handlers swap each button's picture for a selected
 * variant and back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PRIVERIO.SD.Toolbar
{
    public class Popup : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button btnKeepOn;
        private Button btnExit;
        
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
            this.btnKeepOn = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnKeepOn
            // 
            this.btnKeepOn.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnKeepOn.BackColor = System.Drawing.Color.DarkRed;
            this.btnKeepOn.BackgroundImage = global::PRIVERIO.SD.Toolbar.Properties.Resources.btnKeepOn;
            this.btnKeepOn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnKeepOn.FlatAppearance.BorderSize = 0;
            this.btnKeepOn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnKeepOn.Location = new System.Drawing.Point(542, 266);
            this.btnKeepOn.Name = "btnKeepOn";
            this.btnKeepOn.Size = new System.Drawing.Size(153, 28);
            this.btnKeepOn.TabIndex = 4;
            this.btnKeepOn.UseVisualStyleBackColor = false;
            this.btnKeepOn.MouseLeave += new System.EventHandler(this.btnKeepOn_MouseLeave);
            this.btnKeepOn.Click += new System.EventHandler(this.btnKeepOn_Click);
            this.btnKeepOn.MouseEnter += new System.EventHandler(this.btnKeepOn_MouseEnter);
            // 
            // btnExit
            // 
            this.btnExit.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnExit.BackColor = System.Drawing.Color.Transparent;
            this.btnExit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnExit.FlatAppearance.BorderSize = 0;
            this.btnExit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnExit.Image = global::PRIVERIO.SD.Toolbar.Properties.Resources.btnExit;
            this.btnExit.Location = new System.Drawing.Point(175, 203);
            this.btnExit.Margin = new System.Windows.Forms.Padding(0);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(351, 53);
            this.btnExit.TabIndex = 3;
            this.btnExit.TabStop = false;
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.MouseLeave += new System.EventHandler(this.btnExit_MouseLeave);
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            this.btnExit.MouseEnter += new System.EventHandler(this.btnExit_MouseEnter);
            // 
            // Popup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = global::PRIVERIO.SD.Toolbar.Properties.Resources.popup;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(702, 302);
            this.Controls.Add(this.btnKeepOn);
            this.Controls.Add(this.btnExit);
            this.Name = "Popup";
            this.Text = "Popup2";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// pageLoaded chooses the background picture. InitializeComponent must run first because it
        /// sets the default popup image, which this constructor may then replace.
        /// </summary>
        public Popup(bool pageLoaded)
        {
            this.InitializeComponent();

            if (pageLoaded)
                BackgroundImage = PRIVERIO.SD.Toolbar.Properties.Resources.popup2;
        }

        #region Methods

        private void btnExit_Click(object sender, EventArgs e)
        {
            // Abort marks the exit choice for whoever reads DialogResult after the form closes.
            DialogResult = DialogResult.Abort;
            Close();
        }

        private void btnKeepOn_Click(object sender, EventArgs e)
        {
            // Ignore marks the keep-on choice, which keeps it distinct from Abort on the exit
            // button.
            DialogResult = DialogResult.Ignore;
            Close();
        }

        #endregion

        /// <summary>
        /// The exit button swaps Image while the keep-on button swaps BackgroundImage, matching how
        /// InitializeComponent set each one up. Swapping the other property would leave the
        /// original picture showing. Flat style and zero border are reapplied so the button stays
        /// borderless.
        /// </summary>
        private void btnExit_MouseEnter(object sender, EventArgs e)
        {
            btnExit.FlatStyle = FlatStyle.Flat;
            btnExit.FlatAppearance.BorderSize = 0;
            btnExit.Image = PRIVERIO.SD.Toolbar.Properties.Resources.btnExitSelected;
        }

        private void btnExit_MouseLeave(object sender, EventArgs e)
        {
            btnExit.FlatStyle = FlatStyle.Flat;
            btnExit.FlatAppearance.BorderSize = 0;
            btnExit.Image = PRIVERIO.SD.Toolbar.Properties.Resources.btnExit;
        }

        private void btnKeepOn_MouseEnter(object sender, EventArgs e)
        {
            btnKeepOn.FlatStyle = FlatStyle.Flat;
            btnKeepOn.FlatAppearance.BorderSize = 0;
            btnKeepOn.BackgroundImage = PRIVERIO.SD.Toolbar.Properties.Resources.btnKeepOnSelected;
        }

        private void btnKeepOn_MouseLeave(object sender, EventArgs e)
        {
            btnKeepOn.FlatStyle = FlatStyle.Flat;
            btnKeepOn.FlatAppearance.BorderSize = 0;
            btnKeepOn.BackgroundImage = PRIVERIO.SD.Toolbar.Properties.Resources.btnKeepOn;
        }
    }
}
