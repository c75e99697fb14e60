using System;
using System.Windows.Forms;

namespace MEdiaSpaceOffice
{
	/// <summary>
	/// Starts the office node.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Runs the office window until it closes.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new OfficeWindow());
		}
	}
}
