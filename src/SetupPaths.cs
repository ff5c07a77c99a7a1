/*
 * Lets the user edit the two media-path prefixes that the HTML converter reads from the current
 * user's registry. The constructor fills the text boxes from the stored values and leaves them
 * blank if the key is missing. SAVE creates the key if needed, writes both values as typed and
 * closes; CANCEL closes without writing. Because the converter reads the registry on each
 * conversion, saved values take effect at the next display.
 */
using System;
using System.IO; // read/write files
using System.Reflection; // for AssemblyName
using System.Text; // UTF-8 encoder
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Microsoft.Win32;  // registry

namespace GedAsHtml
{
	public class SetupPaths : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.Label oldpathlabel;
		private System.Windows.Forms.TextBox OldPathtextBox;
		private System.Windows.Forms.Label newpathlabel;
		private System.Windows.Forms.TextBox NewPathtextBox;
		private System.Windows.Forms.Label InfoLabel;
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.oldpathlabel = new System.Windows.Forms.Label();
			this.OldPathtextBox = new System.Windows.Forms.TextBox();
			this.newpathlabel = new System.Windows.Forms.Label();
			this.NewPathtextBox = new System.Windows.Forms.TextBox();
			this.InfoLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			//
			// mainMenu1
			//
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			//
			// menuItem1
			//
			this.menuItem1.Text = "SAVE";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			//
			// menuItem2
			//
			this.menuItem2.Text = "CANCEL";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			//
			// oldpathlabel
			//
			this.oldpathlabel.Location = new System.Drawing.Point(5, 13);
			this.oldpathlabel.Name = "oldpathlabel";
			this.oldpathlabel.Size = new System.Drawing.Size(234, 37);
			this.oldpathlabel.Text = "Path to Multimedia files in Gedcom , e.g. \"C:\\Legacy\\Pictures\\\"";
			//
			// OldPathtextBox
			//
			this.OldPathtextBox.Location = new System.Drawing.Point(3, 53);
			this.OldPathtextBox.Name = "OldPathtextBox";
			this.OldPathtextBox.Size = new System.Drawing.Size(235, 21);
			this.OldPathtextBox.TabIndex = 1;
			//
			// newpathlabel
			//
			this.newpathlabel.Location = new System.Drawing.Point(6, 90);
			this.newpathlabel.Name = "newpathlabel";
			this.newpathlabel.Size = new System.Drawing.Size(231, 40);
			this.newpathlabel.Text = "Path to Multimedia files on PDA, e.g. \"\\Storage Card\\Gedcom\\Pictures\\\"";
			//
			// NewPathtextBox
			//
			this.NewPathtextBox.Location = new System.Drawing.Point(3, 133);
			this.NewPathtextBox.Name = "NewPathtextBox";
			this.NewPathtextBox.Size = new System.Drawing.Size(234, 21);
			this.NewPathtextBox.TabIndex = 3;
			//
			// InfoLabel
			//
			this.InfoLabel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.InfoLabel.Location = new System.Drawing.Point(3, 172);
			this.InfoLabel.Name = "InfoLabel";
			this.InfoLabel.Size = new System.Drawing.Size(233, 75);
			this.InfoLabel.Text = "Leave unchanged if pictures etc. are displayed correctly in the HTML viewer";
			//
			// SetupPaths
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.InfoLabel);
			this.Controls.Add(this.NewPathtextBox);
			this.Controls.Add(this.newpathlabel);
			this.Controls.Add(this.OldPathtextBox);
			this.Controls.Add(this.oldpathlabel);
			this.Menu = this.mainMenu1;
			this.Name = "SetupPaths";
			this.Text = "Setup Paths to MultiMedia Files";
			this.ResumeLayout(false);
		}

		public SetupPaths()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();


			try {
				string keyname = "Software\\dk.renreno\\HTMLViewer";
				// A missing key makes the following access throw, which is caught, so both boxes
				// stay empty.
				RegistryKey key = Registry.CurrentUser.OpenSubKey(keyname);
				OldPathtextBox.Text = Convert.ToString(key.GetValue("oldfilepref",""));
				NewPathtextBox.Text = Convert.ToString(key.GetValue("newfilepref",""));
				key.Close();
			} catch {}
		}

		void menuItem2_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		void menuItem1_Click(object sender, System.EventArgs e)
		{
			try {
				string keyname = "Software\\dk.renreno\\HTMLViewer";
				// Opens the key or creates it. The values are stored unnormalized; only the old
				// prefix is lowercased and slash-converted, and only when paths are compared.
				RegistryKey key = Registry.CurrentUser.CreateSubKey(keyname);
				key.SetValue("oldfilepref",OldPathtextBox.Text);
				key.SetValue("newfilepref",NewPathtextBox.Text);
				key.Close();
			} catch {}
			Close();
		}
	}
}
