/*
 * Shows the text of a file named on the command line as HTML in an embedded web browser control.
 * The constructor reads that file as UTF-16 and deletes it; Browse converts the text with
 * GedcomToHTML, writes the result to /tmp.html and navigates the browser there. FILE lines have
 * their media paths rewritten with two prefixes kept in the current user's registry, which
 * SetupPaths edits. The DONE menu deletes /tmp.html and hides the form, and closes it only when
 * doTerminate was set because Browse received null.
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
	public class Main : System.Windows.Forms.Form
	{
		System.Windows.Forms.WebBrowser wb;
		/// <summary>
		/// Path read by the constructor and read again on each click. The first read deletes the
		/// file, so a later click normally shows "&lt;name&gt; not found!".
		/// </summary>
		String file;
		/// <summary>
		/// Set by Browse on null content; menuItem1_Click then closes the form instead of only
		/// hiding it.
		/// </summary>
		bool   doTerminate=false;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		public Main(string[] args)
		{

			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

			wb = new System.Windows.Forms.WebBrowser();
			// Sizes the browser once before the handler is attached; Main_Resize ignores its
			// arguments, so nulls are fine here.
			Main_Resize(null,null);
			this.Resize += new System.EventHandler(Main_Resize);
			this.Click += new System.EventHandler(Main_Click);
			this.Controls.Add(wb);


			string content = null;
			// Silent start: shows a waiting message for the fixed file name, and a later click on
			// the form reads that file.
			if ((args.Length>0) && (args[0].Equals("$SILENT"))) {
				this.Hide();
				this.SendToBack();
				file="gedcommobile.html";
				Browse("Data will be shown s HTML. Press \"Done\" to continue!");
				return;
			}
			// With no arguments, content stays null, so Browse shows the fallback text and marks
			// the form to terminate.
			if (args.Length>0) {
				file = args[0];
				content = getFileContent(args[0]);
			}
			Browse(content);
			this.Show();
		}

		void Main_Click(object sender, System.EventArgs e)
		{
			this.Show();
			this.BringToFront();
			Browse(getFileContent(file));
		}

		/*===========================================
			Adjust web control to new size
		 ===========================================*/
		private void Main_Resize(object sender, System.EventArgs e)
		{
			wb.Top=0;
			wb.Left=0;
			wb.Width=this.Width;
			wb.Height=this.Height;
		}

		/// <summary>
		/// Returns "&lt;name&gt; not found!" for a missing file. It reads the whole file as UTF-16
		/// and deletes it. If reading throws, it returns null; if only the delete throws, the text
		/// is still returned.
		/// </summary>
		private string getFileContent(string name)
		{
			string rstr=null;

			if (!File.Exists(name)) {
				return name+" not found!";
			}
			try {
				TextReader tr = new StreamReader(name,Encoding.Unicode);
				rstr = tr.ReadToEnd();
				tr.Close();
				File.Delete(name); // delete, --> cannot be used again
			} catch {}
			return rstr;
		}
		/*===========================================
			Show data as HTML
		 ===========================================*/
		private void Browse(string txt)
		{
			if (txt==null) {
				txt="This program should only be invoked from within GedcomMobile.";
				doTerminate=true;
			}
			try {
				// Writes UTF-16 to match the charset meta tag from GedcomToHTML. A failed write is
				// swallowed and the browser still navigates to whatever /tmp.html holds.
				TextWriter tw = new StreamWriter("/tmp.html",false, Encoding.Unicode);
				tw.Write(GedcomToHTML(txt));
				tw.Close();
			} catch {}
			wb.Navigate(new Uri("file:///tmp.html"));
			this.BringToFront();
			this.Show();
		}
		/*===========================================
			Get Path to multimedia files on the PDA
		 ===========================================*/
		private string getPath(string orgpath)
		{
			// Prefixes default to empty, and every path starts with "", so a missing key leaves
			// the path lowercased with forward slashes but otherwise unchanged.
			string oldfilepref = "";
			string newfilepref = "";
			orgpath = orgpath.Trim().ToLower();
			orgpath = orgpath.Replace('\\','/');
			try {
				string keyname = "Software\\dk.renreno\\HTMLViewer";
				RegistryKey key = Registry.CurrentUser.OpenSubKey(keyname);
				oldfilepref = Convert.ToString(key.GetValue("oldfilepref",""));
				newfilepref = Convert.ToString(key.GetValue("newfilepref",""));
				key.Close();
			} catch {}
			// With old "C:\Legacy\Pictures\" and new "\Storage Card\Pics\",
			// "C:\Legacy\Pictures\a.JPG" becomes "c:/legacy/pictures/a.jpg" and then "\Storage
			// Card\Pics\a.jpg". The new prefix is inserted as stored, with its backslashes.
			if (orgpath.StartsWith(oldfilepref.ToLower().Replace('\\','/'))) {
				orgpath = newfilepref+orgpath.Substring(oldfilepref.Length);
			}
			return orgpath;
		}
		/*===========================================
			Get prefixing path for thumbnails
		 ===========================================*/
		private string getTBPath()
		{
			string newfilepref = "";
			try {
				string keyname = "Software\\dk.renreno\\HTMLViewer";
				// Reads the registry on every call, so prefixes saved in SetupPaths apply to the
				// next conversion.
				RegistryKey key = Registry.CurrentUser.OpenSubKey(keyname);
				newfilepref = Convert.ToString(key.GetValue("newfilepref",""));
				key.Close();
			} catch {}
			return newfilepref;
		}
		/*===========================================
			Check if common picture
		 ===========================================*/
		private bool isPicture(string path)
		{
			// Matches only .jpg and .gif, ignoring case; other media types become links instead of
			// inline images.
			if (path.ToLower().EndsWith(".jpg")) {
				return true;
			}
			if (path.ToLower().EndsWith(".gif")) {
				return true;
			}
			return false;
		}
		/*===========================================
			Convert gedcom data as a simple HTML page (with styles)
		 ===========================================*/
		string[] font = new string[] {"<font color=\"#000000\">",  // level 0
									  "<font color=\"#FF0000\">",  // level 1
									  "<font color=\"#437C17\">",  // level 2
									  "<font color=\"#4CC417\">",  // level 3
									  "<font color=\"#5EFB6E\">",  // level 4
									  "<font color=\"#003300\">",  // level 5
									  "<font color=\"#003300\">"}; // level 6
		/// <summary>
		/// The list above is indexed by level, and levels beyond its end get bold text without a
		/// colour.
		/// </summary>
		private string GedcomToHTML(string s)
		{
			// Splits on '\n' only, so any '\r' stays at the end of each line.
			string[] lines = s.Split(new char[] {'\n'});
			string res ="";
			for (int i=0;i<lines.Length;i++) {
				int level = -1;
				try {
					// The first two characters are parsed as the level; "1 NAME" parses as 1
					// because surrounding whitespace is allowed. Lines of two characters or fewer,
					// or with a non-numeric start, are copied through with only a line break
					// added.
					if (lines[i].Length>2) {
						string l = lines[i].Substring(0,2);
						level = Convert.ToInt32(l);
					}
				} catch {
					level = -1;
				}
				if (level>=0) {
					string s1="<b>";
					string s2="</b> ";

					if (level<font.Length) {
						s1+=font[level];
						s2 = "</font>"+s2;
					}
					string rest = lines[i].Substring(2);
					string indent = "";
					// Levels 0 and 1 are not indented; level 3 gets two groups of three spaces.
					for (int k=1;k<level;k++) {
						indent+="&nbsp;&nbsp;&nbsp;";
					}
					// The tag runs up to the first space and the rest of the line is the value; a
					// line with no space gets an empty value.
					int sp = rest.IndexOf(' ');
					if (sp<0) sp = rest.Length;
					string tag = rest.Substring(0,sp);
					if (sp+1<rest.Length) {
						rest = rest.Substring(sp+1);
					} else {
						rest = "";
					}
					// special condition
					if (tag.Trim().Equals("FILE") && (rest.Length>0)) {
						string fpath = getPath(rest);
						if (isPicture(fpath)) {
							rest = rest.Trim()+"<br /><center><img src=\""+fpath+"\" /></center></br >";
						} else {
							rest = "<a href=\"file:///"+fpath+"\">"+fpath+"</a>";
						}
					}

					// "2 NAME John" becomes three &nbsp; followed by <b><font color="#437C17">2
					// NAME</font></b>, two spaces, then John<br />.
					lines[i] = indent+s1+level+" "+tag+s2+" "+rest+"<br />\n";
				} else {
					lines[i] +="<br />\n";
				}
				res += lines[i];
			}
			String content = "<html><head>\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-16\">\n</head>\n<body><p>"+res+"\n</p></body></html>";

			int imgwidth =300;
			// Expands <img>name</img> markers in the text into thumbnails 300 pixels wide, opening
			// an italic caption. The </center> replacement closes that caption, and it closes
			// italics on FILE pictures too.
			content = content.Replace("<img>","<img src=\""+getTBPath());
			content = content.Replace("</img>","\" width=\""+imgwidth.ToString()+"\" />\n<br /><i>");
			content = content.Replace("</center>","</i></center>");
			content = content.Replace("<skip>","<br /><b><i>Note:</i> ");
			content = content.Replace("</skip>","</b><br />");

			return content;
		}

		void menuItem1_Click(object sender, System.EventArgs e)
		{
			File.Delete("/tmp.html");
			this.Hide();
			if (doTerminate) {
				Close();
			}
		}

		void menuItem2_Click(object sender, System.EventArgs e)
		{
			// Opened without blocking; this form keeps running while paths are edited.
			SetupPaths dialog = new SetupPaths();
			dialog.Show();
		}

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
			this.SuspendLayout();
			//
			// mainMenu1
			//
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			//
			// menuItem1
			//
			this.menuItem1.Text = "DONE";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			//
			// menuItem2
			//
			this.menuItem2.Text = "Setup Paths";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			//
			// Main
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Menu = this.mainMenu1;
			this.Name = "Main";
			this.Text = "GedcomMobile-HTML";
			this.ResumeLayout(false);
		}
	}
}
