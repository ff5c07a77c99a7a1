using System;
using System.Windows.Forms;

namespace GedAsHtml
{
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[MTAThread]
		private static void Main(string[] args)
		{
			// The command-line arguments select silent or file mode.
			Application.Run(new Main(args));
		}
	}
}
