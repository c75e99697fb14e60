using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MEdiaSpaceCore
{
	/// <summary>Handles a chat line from a node.</summary>
	public delegate void ChatUpdatedHandler(string sender, string message);
	/// <summary>Handles a node's new call name.</summary>
	public delegate void SkypeUserUpdatedHandler(string username);
	/// <summary>Handles the home node's request to send a file.</summary>
	public delegate void FileTransferRequestedHandler(string path);
	/// <summary>Handles a trigger from the home node.</summary>
	public delegate void TriggerHandler(bool istriggered);
	/// <summary>Handles any message from the home node.</summary>
	public delegate void DataReceivedHandler(string path, byte[] data);
	
	/// <summary>
	/// The office node's link to the home node: one message a line, a path, a space and the value in base64.
	/// Every event is raised on the owner's UI thread.
	/// </summary>
	public class OfficeConnection : IDisposable
	{
		private Form owner;
		private TcpClient client = null;
		private object sendLock = new object();
		private string officeSkypeUsername = null;
		private bool doorAvailable = false;
		
		/// <summary>Raised when the connection to the home node is open.</summary>
		public event EventHandler Connected;
		/// <summary>Raised when the home node is present.</summary>
		public event EventHandler HomeConnected;
		/// <summary>Raised when the home node leaves or the connection closes.</summary>
		public event EventHandler HomeDisconnected;
		/// <summary>Raised for a chat line.</summary>
		public event ChatUpdatedHandler ChatUpdated;
		/// <summary>Raised when the home node's call name arrives.</summary>
		public event SkypeUserUpdatedHandler HomeSkypeUserUpdated;
		/// <summary>Raised when the home node asks to send a file.</summary>
		public event FileTransferRequestedHandler FileTransferRequested;
		/// <summary>Raised when the home node releases the door.</summary>
		public event TriggerHandler DoorTriggered;
		/// <summary>Raised when the home node rings the office doorbell.</summary>
		public event TriggerHandler OfficeDoorbellTriggered;
		/// <summary>Raised for every message, after the events above.</summary>
		public event DataReceivedHandler DataReceived;
		
		/// <summary>
		/// Creates a connection whose events are raised on the owner's UI thread.
		/// </summary>
		public OfficeConnection(Form owner)
		{
			this.owner = owner;
			OfficeCaptureSize = new Size(320, 240);
			OfficeCaptureRate = 15;
			OfficeCompression = 50;
			OfficeFrameRateFast = 10;
			OfficeFrameRateSlow = 1;
			OfficeMotionThreshold = 500;
		}
		
		/// <summary>Size of the captured video.</summary>
		public Size OfficeCaptureSize { get; private set; }
		/// <summary>Frames a second the camera captures.</summary>
		public int OfficeCaptureRate { get; private set; }
		/// <summary>JPEG quality of the sent video.</summary>
		public long OfficeCompression { get; private set; }
		/// <summary>Frames a second sent during a call or motion.</summary>
		public int OfficeFrameRateFast { get; set; }
		/// <summary>Frames a second sent otherwise.</summary>
		public int OfficeFrameRateSlow { get; set; }
		/// <summary>Motion sensor value (0 to 1000) above which motion is reported.</summary>
		public int OfficeMotionThreshold { get; set; }
		
		/// <summary>True while the connection is open.</summary>
		[Browsable(false)]
		public bool IsConnected { get { return client != null; } }
		
		/// <summary>True while the home node is present.</summary>
		[Browsable(false)]
		public bool IsClientConnected { get; private set; }
		
		/// <summary>This node's call name, sent to the home node.</summary>
		[Browsable(false)]
		public string OfficeSkypeUsername
		{
			get { return officeSkypeUsername; }
			set
			{
				officeSkypeUsername = value;
				if(value != null)
					Send("/office/skypeuser", value);
			}
		}
		
		/// <summary>
		/// Connects to the home node; on failure shows why and returns false.
		/// </summary>
		public bool Connect(string ip, int port)
		{
			try
			{
				client = new TcpClient(ip, port);
			}
			catch(SocketException ex)
			{
				MessageBox.Show(owner, "Cannot connect to " + ip + ":" + port + ": " + ex.Message, "Connect",
				                MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			Thread reader = new Thread(Read);
			reader.IsBackground = true;
			reader.Start(client);
			OfficeSkypeUsername = officeSkypeUsername;
			SetDoorAvailable(doorAvailable);
			if(Connected != null)
				Connected(this, EventArgs.Empty);
			return true;
		}
		
		/// <summary>
		/// Reads messages until the connection closes and hands each to the UI thread.
		/// </summary>
		private void Read(object state)
		{
			try
			{
				StreamReader reader = new StreamReader(((TcpClient)state).GetStream(), new UTF8Encoding(false));
				string line;
				while((line = reader.ReadLine()) != null)
				{
					int space = line.IndexOf(' ');
					string path = space < 0 ? line : line.Substring(0, space);
					byte[] data = space < 0 ? new byte[0] : Convert.FromBase64String(line.Substring(space + 1));
					owner.BeginInvoke(new DataReceivedHandler(Dispatch), path, data);
				}
			}
			catch(Exception)
			{
				// A broken connection ends like a closed one.
			}
			try
			{
				owner.BeginInvoke(new DataReceivedHandler(Dispatch), "/home/connected", Encoding.UTF8.GetBytes("False"));
			}
			catch(InvalidOperationException)
			{
				// The window is gone.
			}
		}
		
		/// <summary>
		/// Raises the events of one message.
		/// </summary>
		private void Dispatch(string path, byte[] data)
		{
			string text = Encoding.UTF8.GetString(data);
			bool flag;
			bool.TryParse(text, out flag);
			if(path == "/home/connected")
			{
				IsClientConnected = flag;
				EventHandler handler = flag ? HomeConnected : HomeDisconnected;
				if(handler != null)
					handler(this, EventArgs.Empty);
			}
			else if(path.StartsWith("/chat/") && ChatUpdated != null)
				ChatUpdated(path.Substring(6), text);
			else if(path == "/home/skypeuser" && HomeSkypeUserUpdated != null)
				HomeSkypeUserUpdated(text);
			else if(path == "/office/door" && DoorTriggered != null)
				DoorTriggered(flag);
			else if(path == "/office/doorbell" && OfficeDoorbellTriggered != null)
				OfficeDoorbellTriggered(flag);
			else if(path == "/filetransfer" && FileTransferRequested != null)
				FileTransferRequested(text);
			if(DataReceived != null)
				DataReceived(path, data);
		}
		
		/// <summary>
		/// Sends a message to the home node; does nothing while not connected.
		/// </summary>
		public void Send(string path, byte[] data)
		{
			byte[] line = Encoding.UTF8.GetBytes(path + " " + Convert.ToBase64String(data) + "\n");
			lock(sendLock)
			{
				try
				{
					if(client != null)
						client.GetStream().Write(line, 0, line.Length);
				}
				catch(IOException)
				{
					// The reading thread reports the closed connection.
				}
			}
		}
		
		/// <summary>
		/// Sends a value as its text.
		/// </summary>
		private void Send(string path, object value)
		{
			Send(path, Encoding.UTF8.GetBytes(value.ToString()));
		}
		
		/// <summary>Sends a chat line from the office.</summary>
		public void SendChatMessage(string message)
		{
			Send("/chat/office", message);
		}
		
		/// <summary>Tells the home node whether the door can be released.</summary>
		public void SetDoorAvailable(bool available)
		{
			doorAvailable = available;
			Send("/office/door/available", available);
		}
		
		/// <summary>Rings the home node's doorbell.</summary>
		public void RingHomeDoorbell()
		{
			Send("/home/doorbell", true);
		}
		
		/// <summary>Tells the home node whether motion is seen.</summary>
		public void MotionTrigger(bool triggered)
		{
			Send("/office/motion", triggered);
		}
		
		/// <summary>Cancels the transfer at the path, with the reason.</summary>
		public void CancelTransferRequest(string path, string reason)
		{
			Send(path + "/cancel", reason);
		}
		
		/// <summary>Closes the connection.</summary>
		public void Disconnect()
		{
			lock(sendLock)
			{
				if(client != null)
					client.Close();
				client = null;
			}
		}
		
		/// <summary>Closes the connection.</summary>
		public void Dispose()
		{
			Disconnect();
		}
	}
}
