using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MEdiaSpaceCore
{
	/// <summary>
	/// Sends a file to the home node in 64 KB chunks, or receives one into a folder.
	/// </summary>
	public class FileTransfer
	{
		private OfficeConnection conn;
		private FileStream stream;
		private FileInfo received = null;
		private Timer timer = null;
		
		/// <summary>Raised on the UI thread when the transfer moves on or ends.</summary>
		public event EventHandler Changed;
		
		/// <summary>
		/// Starts sending the file at path plus its name.
		/// </summary>
		public FileTransfer(OfficeConnection conn, string path, FileInfo file) : this(conn, path + file.Name)
		{
			stream = file.OpenRead();
			Length = file.Length;
			Status = "Sending...";
			conn.Send("/filetransfer", Encoding.UTF8.GetBytes(DictionaryPath));
			conn.Send(DictionaryPath + "/length", Encoding.UTF8.GetBytes(Length.ToString()));
			timer = new Timer();
			timer.Interval = 10;
			timer.Tick += new EventHandler(timer_Tick);
			timer.Start();
		}
		
		/// <summary>
		/// Receives the transfer at path into the folder, which is created when missing.
		/// </summary>
		public FileTransfer(OfficeConnection conn, string path, DirectoryInfo folder) : this(conn, path)
		{
			folder.Create();
			received = new FileInfo(Path.Combine(folder.FullName, Path.GetFileName(path)));
			stream = received.Create();
			Status = "Receiving...";
		}
		
		/// <summary>
		/// Follows the connection's messages for the transfer at path.
		/// </summary>
		private FileTransfer(OfficeConnection conn, string path)
		{
			this.conn = conn;
			DictionaryPath = path;
			conn.DataReceived += new DataReceivedHandler(conn_DataReceived);
		}
		
		/// <summary>The transfer's path on the connection.</summary>
		public string DictionaryPath { get; private set; }
		/// <summary>The file's size in bytes, once known.</summary>
		public long Length { get; private set; }
		/// <summary>The bytes sent or received.</summary>
		public long Done { get; private set; }
		/// <summary>True once the transfer has ended, whole or cancelled.</summary>
		public bool IsFinished { get; private set; }
		/// <summary>What the transfer is doing.</summary>
		public string Status { get; private set; }
		
		/// <summary>
		/// Cancels the transfer and tells the other side why.
		/// </summary>
		public void Cancel(string reason)
		{
			conn.CancelTransferRequest(DictionaryPath, reason);
			Stop("Cancelled: " + reason, true);
		}
		
		/// <summary>
		/// Sends the next chunk, or the empty one that ends the file.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			byte[] chunk = new byte[65536];
			int count = stream.Read(chunk, 0, chunk.Length);
			Array.Resize(ref chunk, count);
			conn.Send(DictionaryPath, chunk);
			Done += count;
			if(count == 0)
				Stop("Sent.", false);
			else if(Changed != null)
				Changed(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// Takes the length, chunks and cancel of this transfer.
		/// </summary>
		private void conn_DataReceived(string path, byte[] data)
		{
			if(path == DictionaryPath + "/cancel")
				Stop("Cancelled by the other side: " + Encoding.UTF8.GetString(data), true);
			else if(received == null)
				return;
			else if(path == DictionaryPath + "/length")
				Length = long.Parse(Encoding.UTF8.GetString(data));
			else if(path == DictionaryPath && data.Length == 0)
				Stop("Received.", false);
			else if(path == DictionaryPath)
			{
				stream.Write(data, 0, data.Length);
				Done += data.Length;
				if(Changed != null)
					Changed(this, EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// Ends the transfer; a cancelled one deletes what it received.
		/// </summary>
		private void Stop(string status, bool cancelled)
		{
			IsFinished = true;
			Status = status;
			conn.DataReceived -= new DataReceivedHandler(conn_DataReceived);
			if(timer != null)
				timer.Stop();
			stream.Close();
			if(cancelled && received != null)
				received.Delete();
			if(Changed != null)
				Changed(this, EventArgs.Empty);
		}
	}
}
