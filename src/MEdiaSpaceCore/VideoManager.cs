using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using WebcamCapture;

namespace MEdiaSpaceCore
{
	/// <summary>Handles a video frame.</summary>
	public delegate void FrameReceivedHandler(object sender, Bitmap frame);
	
	/// <summary>
	/// Shows the office camera, sends its frames to the home node as JPEGs and shows the home node's frames.
	/// </summary>
	public class VideoManager
	{
		private OfficeConnection conn;
		private Webcam camera;
		private long compression;
		private bool transmitting = false;
		private int transmitRate = 1;
		private DateTime lastSent = DateTime.MinValue;
		
		/// <summary>Raised on the UI thread for each camera frame.</summary>
		public event FrameReceivedHandler LocalFrameReceived;
		/// <summary>Raised on the UI thread for each frame from the home node.</summary>
		public event FrameReceivedHandler RemoteFrameReceived;
		
		/// <summary>
		/// Prepares the camera at the given size and rate, and the JPEG quality of sent frames.
		/// </summary>
		public VideoManager(OfficeConnection conn, Size captureSize, int captureRate, long compression)
		{
			this.conn = conn;
			this.compression = compression;
			camera = new Webcam(captureSize, captureRate);
			camera.FrameCaptured += new FrameCapturedHandler(camera_FrameCaptured);
			conn.DataReceived += new DataReceivedHandler(conn_DataReceived);
		}
		
		/// <summary>Starts the camera.</summary>
		public void StartVideo()
		{
			camera.Start();
		}
		
		/// <summary>Starts sending frames to the home node.</summary>
		public void StartTransmitting()
		{
			transmitting = true;
		}
		
		/// <summary>Stops sending frames.</summary>
		public void StopTransmitting()
		{
			transmitting = false;
		}
		
		/// <summary>Sets how many frames a second are sent.</summary>
		public void SetTransmitRate(int framesPerSecond)
		{
			transmitRate = framesPerSecond;
		}
		
		/// <summary>
		/// Shows a camera frame and sends it when its time has come.
		/// </summary>
		private void camera_FrameCaptured(Bitmap frame)
		{
			if(LocalFrameReceived != null)
				LocalFrameReceived(this, frame);
			if(!transmitting || transmitRate <= 0 || (DateTime.Now - lastSent).TotalSeconds < 1.0 / transmitRate)
				return;
			lastSent = DateTime.Now;
			ImageCodecInfo jpeg = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
			EncoderParameters quality = new EncoderParameters(1);
			quality.Param[0] = new EncoderParameter(Encoder.Quality, compression);
			MemoryStream ms = new MemoryStream();
			frame.Save(ms, jpeg, quality);
			conn.Send("/office/video", ms.ToArray());
		}
		
		/// <summary>
		/// Shows a frame from the home node.
		/// </summary>
		private void conn_DataReceived(string path, byte[] data)
		{
			if(path == "/home/video" && RemoteFrameReceived != null)
				RemoteFrameReceived(this, new Bitmap(new MemoryStream(data)));
		}
	}
}
