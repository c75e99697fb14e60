// Stand-in for a webcam, which this machine lacks: it draws a test picture, the time and a frame count,
// at the capture size and rate on a Windows Forms timer.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WebcamCapture
{
	/// <summary>Handles a captured frame.</summary>
	public delegate void FrameCapturedHandler(Bitmap frame);
	
	/// <summary>
	/// A simulated camera.
	/// </summary>
	public class Webcam
	{
		private Size size;
		private Timer timer = new Timer();
		private int count = 0;
		private Bitmap previous = null;
		
		/// <summary>Raised on the UI thread for each frame.</summary>
		public event FrameCapturedHandler FrameCaptured;
		
		/// <summary>Prepares a camera of the given size and frames a second.</summary>
		public Webcam(Size size, int rate)
		{
			this.size = size;
			timer.Interval = Math.Max(1, 1000 / rate);
			timer.Tick += new EventHandler(timer_Tick);
		}
		
		/// <summary>Starts capturing.</summary>
		public void Start()
		{
			timer.Start();
		}
		
		/// <summary>
		/// Draws the next frame and hands it on; the frame before it is no longer shown and is freed.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			Bitmap frame = new Bitmap(size.Width, size.Height);
			using(Graphics g = Graphics.FromImage(frame))
			{
				count++;
				g.Clear(Color.FromArgb(count * 7 % 256, 96, 160));
				g.FillEllipse(Brushes.White, count * 5 % size.Width, size.Height / 3, size.Height / 3, size.Height / 3);
				g.DrawString(DateTime.Now.ToString("HH:mm:ss") + " #" + count, SystemFonts.DefaultFont, Brushes.White, 8, 8);
			}
			if(FrameCaptured != null)
				FrameCaptured(frame);
			if(previous != null)
				previous.Dispose();
			previous = frame;
		}
	}
}
