using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MEdiaSpaceCore
{
	/// <summary>
	/// While armed, blanks the screen after two minutes; a key or click removes the blank window.
	/// </summary>
	public class ScreenSaver : Component
	{
		private Timer timer = new Timer();
		private Form blank = null;
		private bool active = false;
		
		/// <summary>
		/// Prepares a disarmed screen saver.
		/// </summary>
		public ScreenSaver()
		{
			timer.Interval = 120000;
			timer.Tick += new EventHandler(timer_Tick);
		}
		
		/// <summary>Arms or disarms the screen saver.</summary>
		public bool IsActive
		{
			get { return active; }
			set
			{
				active = value;
				timer.Enabled = value && blank == null;
			}
		}
		
		/// <summary>
		/// Covers the screen with a blank window.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			timer.Stop();
			blank = new Form();
			blank.FormBorderStyle = FormBorderStyle.None;
			blank.BackColor = Color.Black;
			blank.TopMost = true;
			blank.StartPosition = FormStartPosition.Manual;
			blank.Bounds = Screen.PrimaryScreen.Bounds;
			blank.KeyDown += new KeyEventHandler(blank_Input);
			blank.MouseDown += new MouseEventHandler(blank_Input);
			blank.Show();
		}
		
		/// <summary>
		/// Removes the blank window and arms the screen saver again.
		/// </summary>
		private void blank_Input(object sender, EventArgs e)
		{
			TearDown();
			IsActive = active;
		}
		
		/// <summary>Removes the blank window.</summary>
		public void TearDown()
		{
			if(blank != null)
				blank.Dispose();
			blank = null;
		}
		
		/// <summary>Disarms the screen saver and removes the blank window.</summary>
		public void Close()
		{
			IsActive = false;
			TearDown();
		}
		
		/// <summary>
		/// Closes the screen saver for good.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				Close();
				timer.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
