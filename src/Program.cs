using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using bririzoLib;
using HostServices;

namespace quasaNex
{
	static class Program
	{
		/// <summary>Opens the project file given as the first argument in the main window.</summary>
		[STAThread]
		static int Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			Application.ThreadException += Application_ThreadException;
			if(args.Length == 0) { Console.Error.WriteLine("usage: quasaNex.exe PROJECT.xml"); return 1; }
			string file = args[0];
			Project proj;
			try { proj = Project.Load(Path.GetFullPath(file)); }
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "quasaNex", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return 2;
			}
			Application.Run(new MainFrm(proj));
			return 0;
		}
		/// <summary>A MessageException is a message for the user; anything else an error.</summary>
		static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			if(e.Exception is MessageException) ilLIB.MsgBox(e.Exception.Message);
			else MessageBox.Show(ilLIB.MainForm, e.Exception.ToString(), "quasaNex", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
