/*
 * Tests drive the Main viewer form from start to end. Each test writes GEDCOM text to a file and
 * constructs Main with that path as its argument, then reads back the HTML page Main writes to
 * /tmp.html to check colours, indents, images and notes. Tests that depend on path prefixes run
 * inside WithPrefixes, which stores the prefixes in the current user's registry before the body
 * runs and restores them afterwards. Menu items, and a subclass that exposes OnClick, stand in for
 * user clicks.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;  // registry
using Xunit;

namespace GedAsHtml.Tests
{
	public class JobTests
	{
		/// <summary>
		/// Key holding oldfilepref and newfilepref, the values the setup dialog shows and the view
		/// applies.
		/// </summary>
		const string keyname = "Software\\dk.renreno\\HTMLViewer";

		/*===========================================
			Main with a window click, as a user gives it
		 ===========================================*/
		class ClickableMain : Main
		{
			public ClickableMain(string[] args) : base(args) {}
			/// <summary>
			/// OnClick is protected, so this subclass is how a test raises the click that ends a
			/// silent start.
			/// </summary>
			public void ClickWindow()
			{
				OnClick(EventArgs.Empty);
			}
		}

		static string WriteData(string path, string gedcom)
		{
			// UTF-16 with a byte order mark, the same encoding Page reads with.
			File.WriteAllText(path, gedcom, Encoding.Unicode);
			return path;
		}

		static string Page()
		{
			// Main writes its page to this fixed path, so each read sees the page of the latest
			// Main.
			return File.ReadAllText("/tmp.html", Encoding.Unicode);
		}

		static string View(string gedcom)
		{
			// The constructor alone renders the page; the form is disposed once the page has been
			// read.
			using (Main viewer = new Main(new string[] {WriteData(Path.GetTempFileName(), gedcom)})) {
				return Page();
			}
		}

		/*===========================================
			Run with the saved path prefixes set, then put the registry back
		 ===========================================*/
		static void WithPrefixes(string oldfilepref, string newfilepref, Action body)
		{
			string vendor = "Software\\dk.renreno";
			// Records the outermost key this run creates, so that cleanup can remove it. That is
			// the vendor key if it is absent, otherwise HTMLViewer if that is absent, otherwise
			// null, and then nothing is deleted.
			string created = Registry.CurrentUser.OpenSubKey(vendor) == null ? vendor
				: Registry.CurrentUser.OpenSubKey(keyname) == null ? keyname : null;
			RegistryKey key = Registry.CurrentUser.CreateSubKey(keyname);
			// These are null when the value is absent, and the finally block then leaves that
			// value deleted.
			object savedOld = key.GetValue("oldfilepref");
			object savedNew = key.GetValue("newfilepref");
			key.SetValue("oldfilepref", oldfilepref);
			key.SetValue("newfilepref", newfilepref);
			key.Close();
			try {
				body();
			} finally {
				// Mono drops a key's handle for all when one of them is closed: open it anew
				key = Registry.CurrentUser.CreateSubKey(keyname);
				// Passing false avoids an exception when the value is already gone.
				key.DeleteValue("oldfilepref", false);
				key.DeleteValue("newfilepref", false);
				if (savedOld != null) key.SetValue("oldfilepref", savedOld);
				if (savedNew != null) key.SetValue("newfilepref", savedNew);
				key.Close();
				if (created != null) Registry.CurrentUser.DeleteSubKeyTree(created, false);
			}
		}

		[Fact]
		public void ViewShowsGedcomAsColouredIndentedHtml()
		{
			WithPrefixes("", "", () => {
				string data = WriteData(Path.GetTempFileName(),
					"0 @I1@ INDI\n1 NAME John /Smith/\n2 FILE Photo.JPG\n1 NOTE <img>thumb.jpg</img>Grave<skip>private</skip>\n");
				using (Main viewer = new Main(new string[] {data})) {
					string page = Page();
					// The data file is deleted once Main has read it.
					Assert.False(File.Exists(data));
					Assert.True(viewer.Visible);
					Assert.Contains("<body><p><b><font color=\"#000000\">0 @I1@</font></b>  INDI<br />\n", page);
					Assert.Contains("\n<b><font color=\"#FF0000\">1 NAME</font></b>  John /Smith/<br />\n", page);
					// With empty prefixes, FILE Photo.JPG becomes a centred image with the
					// lowercased name photo.jpg.
					Assert.Contains("\n&nbsp;&nbsp;&nbsp;<b><font color=\"#437C17\">2 FILE</font></b>  Photo.JPG<br /><center><img src=\"photo.jpg\" /></i></center>", page);
					// In a NOTE, the img tag becomes a 300-wide image, the text goes into italics,
					// and the skip content shows as a bold Note.
					Assert.Contains("<img src=\"thumb.jpg\" width=\"300\" />\n<br /><i>Grave<br /><b><i>Note:</i> private</b><br />", page);
				}
			});
		}

		[Fact]
		public void StartWithoutDataSaysWhy()
		{
			using (Main viewer = new Main(new string[0])) {
				// With no argument, or with a missing file, the page says why instead of showing
				// data.
				Assert.Contains("<p>This program should only be invoked from within GedcomMobile.<br />", Page());
			}
			using (Main viewer = new Main(new string[] {"/no/such/data.txt"})) {
				Assert.Contains("<p>/no/such/data.txt not found!<br />", Page());
			}
		}

		[Fact]
		public void SilentStartShowsTheHtmlFileOnAClick()
		{
			// $SILENT first shows a prompt. The gedcommobile.html file in the working directory is
			// rendered and deleted only on the click.
			string data = WriteData("gedcommobile.html", "0 HEAD\n1 SOUR GedcomMobile\n");
			using (ClickableMain viewer = new ClickableMain(new string[] {"$SILENT"})) {
				Assert.Contains("<p>Data will be shown s HTML. Press \"Done\" to continue!<br />", Page());
				Assert.True(File.Exists(data));
				viewer.ClickWindow();
				Assert.Contains("<b><font color=\"#FF0000\">1 SOUR</font></b>  GedcomMobile<br />", Page());
				Assert.False(File.Exists(data));
			}
		}

		[Fact]
		public void DoneDeletesThePageAndEndsOnlyAStartWithoutData()
		{
			using (Main viewer = new Main(new string[] {WriteData(Path.GetTempFileName(), "0 HEAD\n")})) {
				// The first menu item is Done. It deletes the page, but with data it only hides
				// the form.
				viewer.Menu.MenuItems[0].PerformClick();
				Assert.False(File.Exists("/tmp.html"));
				Assert.False(viewer.Visible);
				Assert.False(viewer.IsDisposed);
			}
			Main empty = new Main(new string[0]);
			empty.Menu.MenuItems[0].PerformClick();
			Assert.False(File.Exists("/tmp.html"));
			Assert.True(empty.IsDisposed);
		}

		[Fact]
		public void SetupPathsSavesOnlyOnSaveAndTheNextViewUsesThePrefixes()
		{
			WithPrefixes("C:\\Old\\", "/old/", () => {
				using (Main viewer = new Main(new string[0])) {
					viewer.Menu.MenuItems[1].PerformClick();
					Form dialog = Application.OpenForms["SetupPaths"];
					Assert.Equal("C:\\Old\\", dialog.Controls["OldPathtextBox"].Text);
					Assert.Equal("/old/", dialog.Controls["NewPathtextBox"].Text);
					dialog.Controls["NewPathtextBox"].Text = "/cancelled/";
					// The second item cancels, and the reopened dialog still showing /old/ proves
					// nothing was saved.
					dialog.Menu.MenuItems[1].PerformClick();
					Assert.True(dialog.IsDisposed);

					viewer.Menu.MenuItems[1].PerformClick();
					dialog = Application.OpenForms["SetupPaths"];
					Assert.Equal("/old/", dialog.Controls["NewPathtextBox"].Text);
					dialog.Controls["OldPathtextBox"].Text = "C:\\Pics\\";
					dialog.Controls["NewPathtextBox"].Text = "/media/";
					dialog.Menu.MenuItems[0].PerformClick();
					Assert.True(dialog.IsDisposed);
				}
				// C:\Pics\Sub\a.gif has its old prefix replaced by /media/ and its backslashes
				// turned to slashes, and it is lowercased, giving /media/sub/a.gif.
				string page = View("1 FILE C:\\Pics\\Sub\\a.gif\n1 NOTE <img>b.jpg</img>\n");
				Assert.Contains("<center><img src=\"/media/sub/a.gif\" />", page);
				Assert.Contains("<img src=\"/media/b.jpg\" width=\"300\" />", page);
			});
		}

		/*===========================================
			Rules of the view
		 ===========================================*/
		[Fact]
		public void DeepLevelsGetNoColourAndOtherLinesPassThrough()
		{
			string page = View("6 NOTE x\n7 CONT deep\nfree text\n");
			// Levels up to 6 get a colour, while level 7 is only bold. Lines without a level pass
			// through with a line break.
			Assert.Contains("<b><font color=\"#003300\">6 NOTE</font></b>  x<br />\n", page);
			Assert.Contains("<b>7 CONT</b>  deep<br />\n", page);
			Assert.Contains("\nfree text<br />\n", page);
		}

		[Fact]
		public void FileLinksOtherFilesAndKeepsPathsOutsideTheOldPrefix()
		{
			WithPrefixes("C:\\Pics\\", "/media/", () => {
				string page = View("1 FILE D:\\Docs\\Will.PDF\n1 FILE D:\\Docs\\face.jpg\n");
				Assert.Contains("<a href=\"file:///d:/docs/will.pdf\">d:/docs/will.pdf</a><br />", page);
				Assert.Contains("<center><img src=\"d:/docs/face.jpg\" />", page);
			});
		}
	}
}
