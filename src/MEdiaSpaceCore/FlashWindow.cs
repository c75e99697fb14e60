using System;
using System.Drawing;
using System.Windows.Forms;

namespace MEdiaSpaceCore
{
	/// <summary>
	/// Makes a window blink, in managed code.
	/// </summary>
	public static class FlashWindow
	{
		/// <summary>
		/// Blinks the form's background count times.
		/// </summary>
		public static void Flash(Form form, uint count)
		{
			Color original = form.BackColor;
			uint changes = count * 2;
			Timer timer = new Timer();
			timer.Interval = 250;
			timer.Tick += delegate
			{
				form.BackColor = form.BackColor == original ? SystemColors.Highlight : original;
				if(--changes == 0)
					timer.Dispose();
			};
			timer.Start();
		}
	}
}
