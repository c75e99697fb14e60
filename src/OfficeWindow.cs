using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GroupLab.Phidgets;
using System.Net;
using MEdiaSpaceOffice.Properties;
using MEdiaSpaceCore;
using System.Media;
using System.Threading;

namespace MEdiaSpaceOffice
{
	/// <summary>
	/// Main form of the office node, which owns the connection, video, Skype audio and InterfaceKit
	/// objects for its whole lifetime and releases them in OfficeWindow_FormClosed.
	/// </summary>
	public class OfficeWindow : Form
	{
		/// <summary>
		/// These delegate signatures match the two ThreadSafeCall overloads, so BeginInvoke can
		/// re-enter them on the UI thread with the same arguments.
		/// </summary>
		protected delegate void ThreadSafeControlCallDelegate(Control control, string method, object[] parameters);
		protected delegate void ThreadSafeComponentCallDelegate(Component control, string method, object[] parameters);
		
		private StatusStrip statusStrip1;
		private ToolStripStatusLabel toolStripStatusLabel1;
		private ToolStripStatusLabel lblStatus;
		private TextBox txtChatInput;
		private System.Windows.Forms.Timer tmrMotionTimeout;
		private PictureBox pbIncoming;
		private Button btnPhone;
		private Button btnDocument;
		private PictureBox pbOutgoing;
		private RichTextBox txtChatOutput;
		private Button btnDoorbell;
		private Button btnConfig;
		private ToolStripStatusLabel lblMotionTrigger;
		private ToolStripProgressBar pbMotionTrigger;
		
		private OfficeConnection conn = null;
		private VideoManager video = null;
		private SkypeManager audio = null;
		private FileTransferDialog frmTransfer = null;
		private InterfaceKit ifkit = null;
		
		private ScreenSaver ssaver = new ScreenSaver();
		
		private IContainer components = null;
		
		// CONSTRUCTION - - - - - - - -
		// - - - - - - - - - - - - - - -
		
		/// <summary>
		/// Constructs the GUI for MEdiaSpaceOffice.
		/// </summary>
		public OfficeWindow()
		{
			InitializeComponent();
			
			// Prepare MEdiaSpace connection system.
			conn = new OfficeConnection(this);
			conn.Connected += new EventHandler(conn_Connected);
			conn.ChatUpdated += new ChatUpdatedHandler(conn_ChatUpdated);
			conn.HomeSkypeUserUpdated += new SkypeUserUpdatedHandler(conn_HomeSkypeUserUpdated);
			conn.FileTransferRequested += new FileTransferRequestedHandler(conn_FileTransferRequested);
			conn.HomeConnected += new EventHandler(conn_HomeConnected);
			conn.HomeDisconnected += new EventHandler(conn_HomeDisconnected);
			conn.DoorTriggered += new TriggerHandler(conn_DoorTriggered);
			conn.OfficeDoorbellTriggered += new TriggerHandler(conn_DoorbellTriggered);
			// The door stays marked unavailable until the InterfaceKit attaches and ifkit_Attach
			// reports it.
			conn.SetDoorAvailable(false);
			
			// Prepare video capture system.
			video = new VideoManager(conn, conn.OfficeCaptureSize, conn.OfficeCaptureRate, conn.OfficeCompression);
			video.LocalFrameReceived += new FrameReceivedHandler(video_LocalFrameReceived);
			video.RemoteFrameReceived += new FrameReceivedHandler(video_RemoteFrameReceived);
			video.StartVideo();
			
			// Prepare audio system.
			audio = new SkypeManager(null);
			// The local Skype name is handed to the connection so the home node can call back.
			conn.OfficeSkypeUsername = audio.CurrentUsername;
			audio.CallConnected += new SkypeManager.CallConnectedHandler(audio_CallConnected);
			audio.CallingAvailable += new SkypeManager.CallingAvailableHandler(audio_CallingAvailable);
			
			// Prepare InterfaceKit.
			ifkit = new InterfaceKit();
			ifkit.AutoAttach = true;
			// When InterfaceKitFirst is true there is no serial filter, so the first board to
			// attach is used.
			if(!Settings.Default.InterfaceKitFirst)
				ifkit.FilterSerialNumbers.Add(Settings.Default.InterfaceKitSerial);
			ifkit.Attach += new EventHandler(ifkit_Attach);
			// Detach goes to the same handler as Attach, because the handler reads the board's
			// Attached flag and reports true or false to the connection either way.
			ifkit.Detach += new EventHandler(ifkit_Attach);
			ifkit.InputChange += new BitStateChangeEventHandler(ifkit_InputChange);
			ifkit.SensorChange += new IndexSensorChangeEventHandler(ifkit_SensorChange);
		}
		
		/// <summary>
		/// Shows the connection dialog and attempts to establish a connection to the home node.
		/// This is the first event to fire when the form is shown.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void OfficeWindow_Load(object sender, EventArgs e)
		{
			// The dialog repeats until a connection succeeds. A failed attempt shows it again, and
			// cancelling ends the application.
			while(!conn.IsConnected)
			{
				// Ask user to connect to the home node.
				ConnectDialog dlg = new ConnectDialog();
				if(dlg.ShowDialog() != DialogResult.OK)
				{
					// If the user cancels the home connection, then the office node is not needed.
					Application.Exit();
					return;
				}
			
				if(conn.Connect(dlg.SelectedIP.ToString(), dlg.SelectedPort))
				{
					// Save the target IP and port as a UI convenience.
					SaveConnectionSettings(dlg.SelectedIP.ToString(), dlg.SelectedPort);
					                       
					// Start transmitting video to the remote node.
					video.StartTransmitting();
				}
			}
		}
		
		/// <summary>
		/// Attempts to safely invoke the given method/property on the given control on the UI thread.
		/// </summary>
		/// <param name="control">The control to invoke the method on.</param>
		/// <param name="member">The member of the control to invoke.</param>
		/// <param name="parameters">Parameters for the method (May be empty)</param>
		protected void ThreadSafeCall(Control control, string member, object[] parameters)
		{
			// If the object has not been created yet, then there is no reason to invoke anything.
		    if(control == null) return;
		    
			// Check to see if method call is being made on a GUI thread other than the main thread.
			if(control.InvokeRequired)
			{
				// Invoke a delegate to complete the method call on the main thread.
				ThreadSafeControlCallDelegate delegateInstance = new ThreadSafeControlCallDelegate(ThreadSafeCall);
		        // BeginInvoke is called on the form, not on the control, and returns at once, so
		        // the member is applied later when the UI thread reaches the queued call.
		        this.BeginInvoke(delegateInstance, new object[] { control, member, parameters } );
		    }
		    else
		    {
				// Try to find method and invoke it.
				MethodInfo method = control.GetType().GetMethod(member);
				if(method != null)
				{
					// The lookup is by name only, so the member must not be overloaded, and the
					// parameters array must match the method's signature.
					method.Invoke(control, parameters);
				}
				else
				{
					// Find property and set its value.
					PropertyInfo property = control.GetType().GetProperty(member);
					// The property fallback reads only parameters[0], so property sets need an
					// array with exactly the new value in it.
					if(property != null)
						property.SetValue(control, parameters[0], null);
		    	}
		    }
		}
		
		/// <summary>
		/// Attempts to safely invoke the given method/property on the given component on the UI thread.
		/// </summary>
		/// <param name="control">The component to invoke the method on.</param>
		/// <param name="member">The member of the component to invoke.</param>
		/// <param name="parameters">Parameters for the method (May be empty)</param>
		protected void ThreadSafeCall(Component control, string member, object[] parameters)
		{
			// Check to see if method call is being made on a GUI thread other than the main thread.
			ThreadSafeComponentCallDelegate delegateInstance = new ThreadSafeComponentCallDelegate(ThreadSafeComponentCall);
	        // This overload has no InvokeRequired check and always queues the call, even when it
	        // is already on the UI thread, so the effect is never immediate.
	        this.BeginInvoke(delegateInstance, new object[] { control, member, parameters } );
		}
		
		/// <summary>
		/// A thread-safe method to execute a thread-safe call on a component (on the main thread).
		/// </summary>
		/// <param name="control">The component to invoke the method on.</param>
		/// <param name="member">The member of the component to invoke.</param>
		/// <param name="parameters">Parameters for the method (May be empty).</param>
		protected void ThreadSafeComponentCall(Component control, string member, object[] parameters)
		{
			// Try to find method and invoke it.
			MethodInfo method = control.GetType().GetMethod(member);
			if(method != null)
			{
				method.Invoke(control, parameters);
			}
			else
			{
				// Find property and set its value.
				PropertyInfo property = control.GetType().GetProperty(member);
				if(property != null)
					property.SetValue(control, parameters[0], null);
			}
		}
		
		/// <summary>
		/// Persists the last good home address and port so they are stored in the user settings.
		/// </summary>
		public void SaveConnectionSettings(string ip, int port)
		{
			Settings.Default.OfficeIP = ip;
			Settings.Default.OfficePort = port;
			Settings.Default.Save();
		}
		
		// OFFICE EVENT HANDLERS - - - - -
		// - - - - - - - - - - - - - - - -
		
		/// <summary>
		/// Updates the labels and lists which show the local connection information for this machine.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void conn_Connected(object sender, EventArgs e)
		{
			ssaver.IsActive = true;
			
			string name = Dns.GetHostName();
			string hostinfo = name + " (";
			IPHostEntry host = Dns.GetHostEntry(name);
			foreach(IPAddress ip in host.AddressList)
				hostinfo = hostinfo + ip.ToString() + ", ";
			
			hostinfo = hostinfo.TrimEnd(new char[]{',',' '});
			lblStatus.Text = hostinfo + ")";
		}

		/// <summary>
		/// Invoked when a new frame is received from the local camera.  Displays the frame on the outgoing display.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="frame">The camera frame.</param>
		private void video_LocalFrameReceived(object sender, Bitmap frame)
		{
			pbOutgoing.Image = frame;
		}
		
		/// <summary>
		/// Invoked when a new frame is received from the camera over the network.  Displays.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="frame">The camera frame.</param>
		private void video_RemoteFrameReceived(object sender, Bitmap frame)
		{
			pbIncoming.Image = frame;
		}
		
		/// <summary>
		/// Handles a chat message received from the remote node.
		/// </summary>
		/// <param name="sender">The name of the user sending the message.</param>
		/// <param name="message">The chat message.</param>
		private void conn_ChatUpdated(string sender, string message)
		{
			// Echoes of the office's own messages are dropped here, compared case-insensitively,
			// because they are already added locally when sent.
			if(sender.ToLower().Equals("office"))
				return;
			
			// Update the chat window.
			Invoke(new ChatUpdatedHandler(AddChatMessage), new object[]{sender, message});
		}
		
		/// <summary>
		/// Handles the key down action of the user entering a chat message to be sent.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void chatInputBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Only Return sends a message, and blank or whitespace-only input is ignored.
			if(e.KeyCode == Keys.Return && txtChatInput.Text.Trim() != string.Empty)
			{
				// Update local chat window.
				AddChatMessage("office", txtChatInput.Text);
				
				// Send message and clear text box.
				conn.SendChatMessage(txtChatInput.Text);
				txtChatInput.Text = "";
			}
		}
		
		/// <summary>
		/// Appends a message to the chat window.
		/// </summary>
		/// <param name="sender">The name of the user sending the message.</param>
		/// <param name="message">The chat message.</param>
		private void AddChatMessage(string sender, string message)
		{
			// The sender names are compared case-sensitively, so only exact "office" and "home"
			// get purple and blue, and any other name shows in red.
			if(sender.Equals("office"))
				txtChatOutput.SelectionColor = Color.Purple;
			else if(sender.Equals("home"))
				txtChatOutput.SelectionColor = Color.Blue;
			else
				txtChatOutput.SelectionColor = Color.Red;
				
			// An empty sender skips the header, which also keeps Substring(0, 1) from throwing on
			// an empty string.
			if(sender != string.Empty)
			{
				txtChatOutput.SelectionFont = new Font(txtChatOutput.Font, FontStyle.Bold);
				// The first letter is capitalised, so "home" at 3:05 PM becomes "Home [3:05 PM]: ".
				txtChatOutput.AppendText(sender.Substring(0, 1).ToUpper() + sender.Substring(1) +
				                         " [" + DateTime.Now.ToString("h:mm tt") + "]: ");
				txtChatOutput.SelectionFont = new Font(txtChatOutput.Font, FontStyle.Regular);
			}
			
			txtChatOutput.AppendText(message + "\n");
			txtChatOutput.ScrollToCaret();
		}

		/// <summary>
		/// Handles when an SkypeManager object firest the CallConnected event.
		/// </summary>
		/// <param name="talking">True if the user is in talking mode.</param>
		private void audio_CallConnected(bool talking)
		{
			// Change the icon on the skype call button.
			if(talking)
			{
				btnPhone.Image = Resources.redphone_large;
				// Video goes to the fast rate during a call and back to the slow rate when it
				// ends.
				video.SetTransmitRate(conn.OfficeFrameRateFast);
			}
			else
			{
				btnPhone.Image = Resources.greenphone_large;
				video.SetTransmitRate(conn.OfficeFrameRateSlow);
			}
		}
		
		/// <summary>
		/// Handles when the SkypeManager fires the CallingAvailable event.
		/// </summary>
		/// <param name="available">True if call control is now available.</param>
		private void audio_CallingAvailable(bool available)
		{
			// Enabled or disable the skype call button depending on availability.
			ThreadSafeCall(btnPhone, "Enabled", new object[] { available });
		}
		
		/// <summary>
		/// Handles the event when another node changes its Skype username.
		/// </summary>
		/// <param name="username">The new username of the remote node.</param>
		private void conn_HomeSkypeUserUpdated(string username)
		{
			audio.TargetUsername = username;
		}

		/// <summary>
		/// Starts or ends an audio call to the remote node.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void btnPhone_Click(object sender, EventArgs e)
		{
			// When a call is in progress, or no home Skype user is known yet, a click goes to
			// StopCall instead of starting a call.
			if(!audio.IsTalking && audio.TargetUsername != null)
			{
				audio.StartCall();
			}
			else
			{
				audio.StopCall();
			}
		}
		
		/// <summary>
		/// Requests to send a file to the remote node.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void btnDocument_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Title = "Send file...";
			if(dlg.ShowDialog() == DialogResult.OK)
			{
		   		// Only one transfer runs at a time. frmTransfer is non-null exactly while its
		   		// dialog is open and is cleared in frmTransfer_FormClosed.
		   		if(frmTransfer != null)
				{
					MessageBox.Show("Cannot start a new file transfer because the file transfer window is in use.",
				                    "File Transfer", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					// Open a dialog to show the progress of the file transfer.
					btnDocument.Enabled = false;
					frmTransfer = new FileTransferDialog(false);
					frmTransfer.Transfer = new FileTransfer(conn, "/filetransfer/", new FileInfo(dlg.FileName));
					frmTransfer.FormClosed += new FormClosedEventHandler(frmTransfer_FormClosed);
					frmTransfer.Show();
				}
			}
		}
		
		/// <summary>
		/// Handles the event of a file being requested by the remote node.
		/// </summary>
		/// <param name="path">The file to request.</param>
		private void conn_FileTransferRequested(string path)
		{
			// A request that arrives while a transfer is open is refused back to the sender
			// instead of being queued.
			if(frmTransfer != null)
			{
				conn.CancelTransferRequest(path, "Receiver not ready for more files.");
			}
			else
			{
				// Open a dialog to show the progress of the file transfer.
				ThreadSafeCall(btnDocument, "Enabled", new object[]{false});
				frmTransfer = new FileTransferDialog(false);
				frmTransfer.Transfer = new FileTransfer(conn, path,
				                                        new DirectoryInfo(Settings.Default.FileTransferFolder));
				
				// Attach event handlers.
				frmTransfer.FormClosed += new FormClosedEventHandler(frmTransfer_FormClosed);
				
				// Show the file transfer dialog.
				frmTransfer.Show();
			}
		}
		
		/// <summary>
		/// Handles the event when a file data transfer form is closed.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void frmTransfer_FormClosed(object sender, FormClosedEventArgs e)
		{
			frmTransfer.Dispose();
			frmTransfer = null;
			// The button is re-enabled only if the client is still connected.
			ThreadSafeCall(btnDocument, "Enabled", new object[]{conn.IsClientConnected});
		}
		
		/// <summary>
		/// Updates GUI layouts to reflect a change in the connected state.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void conn_HomeConnected(object sender, EventArgs e)
		{
			// The Component overload is used here, so these screen saver changes are queued to the
			// UI thread.
			ThreadSafeCall(ssaver, "IsActive", new object[]{false});
			ThreadSafeCall(ssaver, "TearDown", new object[0]);
			
			video.SetTransmitRate(conn.OfficeFrameRateSlow);
			
			ThreadSafeCall(btnPhone, "Enabled", new object[]{true});
			ThreadSafeCall(btnDocument, "Enabled", new object[]{true});
			ThreadSafeCall(btnDoorbell, "Enabled", new object[]{true});
            ThreadSafeCall(txtChatOutput, "Enabled", new object[]{true});
            ThreadSafeCall(txtChatInput, "Enabled", new object[]{true});
		}
		
		/// <summary>
		/// Updates GUI layouts to reflect a change in the connected state.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void conn_HomeDisconnected(object sender, EventArgs e)
		{
			ThreadSafeCall(ssaver, "IsActive", new object[]{true});
			
			video.SetTransmitRate(conn.OfficeFrameRateSlow);
			// This clears the last remote frame so a stale image is not left showing after the
			// disconnect.
			ThreadSafeCall(pbIncoming, "Image", new object[]{null});
			
			ThreadSafeCall(btnPhone, "Enabled", new object[]{false});
			ThreadSafeCall(btnDocument, "Enabled", new object[]{false});
			ThreadSafeCall(btnDoorbell, "Enabled", new object[]{false});
            ThreadSafeCall(txtChatOutput, "Enabled", new object[]{false});
            ThreadSafeCall(txtChatInput, "Enabled", new object[]{false});
		}
		
		/// <summary>
		/// Handles when an InterfaceKit is attached or detached.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void ifkit_Attach(object sender, EventArgs e)
		{
			conn.SetDoorAvailable(((InterfaceKit)sender).Attached);
		}
		
		/// <summary>
		/// Triggers the door release.
		/// </summary>
		private void conn_DoorTriggered(bool istriggered)
		{
			if(istriggered && ifkit.Attached)
			{
				// Hold the door switch closed for a certain duration to let the door go.
				ifkit.Outputs[Settings.Default.DoorMotorPort].State = true;
                // This blocks the calling thread for the whole delay, keeping the output on that
                // long; for example, a DoorMotorDelay of 1.5 gives 1500 ms before the motor is
                // switched off again.
                Thread.Sleep((int)(Settings.Default.DoorMotorDelay * 1000));
				ifkit.Outputs[Settings.Default.DoorMotorPort].State = false;
			}
		}
		
		/// <summary>
		/// Opens the local configuration dialog.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void btnConfig_Click(object sender, EventArgs e)
		{
			ControlPanel cp = new ControlPanel(conn);
            cp.ShowDialog();
			cp.Dispose();
		}
		
		/// <summary>
		/// Handles events passed from the InterfaceKit board.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void ifkit_InputChange(object sender, BitStateChangeEventArgs e)
		{
			if(e.Index == Settings.Default.DoorbellPort && e.Value)
			{
				// Send the notification to the home node about the ringing doorbell.
				conn.RingHomeDoorbell();
			}
		}
		
		/// <summary>
		/// Handles events passed from the InterfaceKit board.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void ifkit_SensorChange(object sender, IndexSensorChangeEventArgs e)
		{
			if(e.Index == Settings.Default.MotionSensorPort)
			{
				// Show the value in the progress bar for motion.
				ThreadSafeCall(pbMotionTrigger, "Value", new object[]{e.Value});
				
				// Check the threshold value if enabled:
				if(conn.IsClientConnected && e.Value > conn.OfficeMotionThreshold)
				{
					// If the timer is still running, stop it so that we can reschedule it.
					if(tmrMotionTimeout.Enabled)
		            	tmrMotionTimeout.Stop();
		            
					// Trigger the motion event.
					conn.MotionTrigger(true);
					ThreadSafeCall(lblMotionTrigger, "Visible", new object[]{true});
					ThreadSafeCall(pbMotionTrigger, "Visible", new object[]{false});
					
					// Kick up the framerate of the motion detect.
					video.SetTransmitRate(conn.OfficeFrameRateFast);
				}
				else
				{
					// Start a timer to reset the motion sensor.
					if(!tmrMotionTimeout.Enabled)
		            	ThreadSafeCall(tmrMotionTimeout, "Start", new object[]{});
				}
			}
		}
		
		/// <summary>
		/// Resets the motion sensor trigger.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void tmrMotionTimeout_Tick(object sender, EventArgs e)
		{
			// The timer is stopped first so the reset runs only once per quiet period.
			tmrMotionTimeout.Stop();
			
			conn.MotionTrigger(false);
			lblMotionTrigger.Visible = false;
			pbMotionTrigger.Visible = true;
			video.SetTransmitRate(conn.OfficeFrameRateSlow);
		}
		
		/// <summary>
		/// Attempts to properly dispose and cleanup the application.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void OfficeWindow_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Disconnect from other node.
			if(frmTransfer != null)
			{
                conn.CancelTransferRequest(frmTransfer.Transfer.DictionaryPath,
                                           "Office node is shutting down.");
				// The handler is unhooked first so that Close below does not run
				// frmTransfer_FormClosed, which would null the field and touch the button during
				// shutdown.
				frmTransfer.FormClosed -= new FormClosedEventHandler(frmTransfer_FormClosed);
				frmTransfer.Close();
				frmTransfer.Dispose();
				frmTransfer = null;
			}
			
			// Close down screen saver.
			if(ssaver != null)
			{
				ssaver.Close();
				ssaver.Dispose();
				ssaver = null;
			}
			
			// Dispose of the Phidget stuff:
			if(ifkit != null)
			{
				ifkit.Dispose();
				ifkit = null;
			}
			
			// Stop the video feed and disconnect.
			video.StopTransmitting();
			audio.StopCall();
			audio.Dispose();
			conn.Disconnect();
			conn.Dispose();
			
			// Kill the process.
			System.Diagnostics.Process.GetCurrentProcess().Kill();
		}
		
		/// <summary>
		/// Triggers a doorbell event.
		/// </summary>
		/// <param name="istriggered">True if doorbell is ringing.</param>
		private void conn_DoorbellTriggered(bool istriggered)
		{
			if(!istriggered)
				return;
				
			// The sound plays only if it is enabled and the file exists, so a missing file is
			// silently skipped.
			if(Settings.Default.DoorbellSound && File.Exists(Settings.Default.DoorbellSoundFile))
			{
				SoundPlayer sp = new SoundPlayer(Settings.Default.DoorbellSoundFile);
				sp.Play();
			}
			
			if(Settings.Default.DoorbellFlash)
			{
				// The flash count setting is cast to uint for FlashWindow.Flash.
				FlashWindow.Flash(this, (uint)Settings.Default.DoorbellFlashCount);			
			}
			
			if(Settings.Default.DoorbellFocus)
			{
				// A minimized window is restored first, since bringing it to the front alone would
				// leave it minimized.
				if(this.WindowState == FormWindowState.Minimized)
					this.WindowState = FormWindowState.Normal;
				
				this.BringToFront();
				this.Focus();
			}
		}
		
		/// <summary>
		/// Triggers the doorbell on the home node.
		/// </summary>
		/// <param name="sender">The sender object of this event.</param>
		/// <param name="e">The arguments for this event.</param>
		private void btnDoorbell_Click(object sender, EventArgs e)
		{
			conn.RingHomeDoorbell();
		}
		
		/// <summary>
		/// Disposes of the resources used by the form.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed.</param>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Builds the controls and layout of the form.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(OfficeWindow));
			this.statusStrip1 = new StatusStrip();
			this.toolStripStatusLabel1 = new ToolStripStatusLabel();
			this.lblStatus = new ToolStripStatusLabel();
			this.txtChatInput = new TextBox();
			this.tmrMotionTimeout = new System.Windows.Forms.Timer(this.components);
			this.pbIncoming = new PictureBox();
			this.btnPhone = new Button();
			this.btnDocument = new Button();
			this.pbOutgoing = new PictureBox();
			this.txtChatOutput = new RichTextBox();
			this.btnDoorbell = new Button();
			this.btnConfig = new Button();
			this.lblMotionTrigger = new ToolStripStatusLabel();
			this.pbMotionTrigger = new ToolStripProgressBar();
			this.statusStrip1.SuspendLayout();
			((ISupportInitialize)(this.pbIncoming)).BeginInit();
			((ISupportInitialize)(this.pbOutgoing)).BeginInit();
			this.SuspendLayout();
			// 
			// statusStrip1
			// 
			this.statusStrip1.BackColor = SystemColors.Control;
			this.statusStrip1.Items.AddRange(new ToolStripItem[] {
				this.toolStripStatusLabel1,
				this.lblStatus,
				this.lblMotionTrigger,
				this.pbMotionTrigger});
			this.statusStrip1.Location = new Point(0, 861);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new Size(984, 24);
			this.statusStrip1.TabIndex = 17;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new Size(128, 19);
			this.toolStripStatusLabel1.Text = "Machine Information:";
			// 
			// lblStatus
			// 
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new Size(573, 19);
			this.lblStatus.Spring = true;
			this.lblStatus.Text = "Connecting...";
			this.lblStatus.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// txtChatInput
			// 
			this.txtChatInput.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.txtChatInput.Enabled = false;
			this.txtChatInput.Location = new Point(12, 840);
			this.txtChatInput.Name = "txtChatInput";
			this.txtChatInput.Size = new Size(628, 20);
			this.txtChatInput.TabIndex = 15;
			this.txtChatInput.KeyDown += new KeyEventHandler(this.chatInputBox_KeyDown);
			// 
			// tmrMotionTimeout
			// 
			this.tmrMotionTimeout.Interval = 10000;
			this.tmrMotionTimeout.Tick += new EventHandler(this.tmrMotionTimeout_Tick);
			// 
			// pbIncoming
			// 
			this.pbIncoming.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.pbIncoming.BackColor = Color.Black;
			this.pbIncoming.BorderStyle = BorderStyle.FixedSingle;
			this.pbIncoming.Location = new Point(12, 12);
			this.pbIncoming.Name = "pbIncoming";
			this.pbIncoming.Size = new Size(960, 717);
			this.pbIncoming.SizeMode = PictureBoxSizeMode.Zoom;
			this.pbIncoming.TabIndex = 12;
			this.pbIncoming.TabStop = false;
			// 
			// btnPhone
			// 
			this.btnPhone.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnPhone.BackColor = SystemColors.Control;
			this.btnPhone.Enabled = false;
			this.btnPhone.FlatAppearance.MouseDownBackColor = SystemColors.ButtonShadow;
			this.btnPhone.Image = Resources.greenphone_large;
			this.btnPhone.Location = new Point(646, 733);
			this.btnPhone.Name = "btnPhone";
			this.btnPhone.Size = new Size(127, 127);
			this.btnPhone.TabIndex = 19;
			this.btnPhone.UseVisualStyleBackColor = false;
			this.btnPhone.Click += new EventHandler(this.btnPhone_Click);
			// 
			// btnDocument
			// 
			this.btnDocument.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnDocument.BackColor = SystemColors.Control;
			this.btnDocument.Enabled = false;
			this.btnDocument.FlatAppearance.MouseDownBackColor = SystemColors.ButtonShadow;
			this.btnDocument.Image = Resources.document_large;
			this.btnDocument.Location = new Point(777, 733);
			this.btnDocument.Name = "btnDocument";
			this.btnDocument.Size = new Size(127, 127);
			this.btnDocument.TabIndex = 18;
			this.btnDocument.UseVisualStyleBackColor = false;
			this.btnDocument.Click += new EventHandler(this.btnDocument_Click);
			// 
			// pbOutgoing
			// 
			this.pbOutgoing.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.pbOutgoing.BackColor = Color.Black;
			this.pbOutgoing.BorderStyle = BorderStyle.FixedSingle;
			this.pbOutgoing.Location = new Point(716, 30);
			this.pbOutgoing.Name = "pbOutgoing";
			this.pbOutgoing.Size = new Size(240, 180);
			this.pbOutgoing.SizeMode = PictureBoxSizeMode.Zoom;
			this.pbOutgoing.TabIndex = 20;
			this.pbOutgoing.TabStop = false;
			// 
			// txtChatOutput
			// 
			this.txtChatOutput.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.txtChatOutput.Enabled = false;
			this.txtChatOutput.Location = new Point(12, 733);
			this.txtChatOutput.Name = "txtChatOutput";
			this.txtChatOutput.ReadOnly = true;
			this.txtChatOutput.ScrollBars = RichTextBoxScrollBars.Vertical;
			this.txtChatOutput.Size = new Size(628, 101);
			this.txtChatOutput.TabIndex = 21;
			this.txtChatOutput.Text = "";
			// 
			// btnDoorbell
			// 
			this.btnDoorbell.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnDoorbell.Enabled = false;
			this.btnDoorbell.Location = new Point(908, 733);
			this.btnDoorbell.Name = "btnDoorbell";
			this.btnDoorbell.Size = new Size(64, 64);
			this.btnDoorbell.TabIndex = 22;
			this.btnDoorbell.Text = "Doorbell";
			this.btnDoorbell.UseVisualStyleBackColor = true;
			this.btnDoorbell.Click += new EventHandler(this.btnDoorbell_Click);
			// 
			// btnConfig
			// 
			this.btnConfig.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnConfig.Image = ((Image)(resources.GetObject("btnConfig.Image")));
			this.btnConfig.Location = new Point(908, 796);
			this.btnConfig.Name = "btnConfig";
			this.btnConfig.Size = new Size(64, 64);
			this.btnConfig.TabIndex = 22;
			this.btnConfig.UseVisualStyleBackColor = true;
			this.btnConfig.Click += new EventHandler(this.btnConfig_Click);
			// 
			// lblMotionTrigger
			// 
			this.lblMotionTrigger.ForeColor = Color.Red;
			this.lblMotionTrigger.Name = "lblMotionTrigger";
			this.lblMotionTrigger.Size = new Size(135, 19);
			this.lblMotionTrigger.Text = "Motion Triggered!";
			this.lblMotionTrigger.Visible = false;
			// 
			// pbMotionTrigger
			// 
			this.pbMotionTrigger.Maximum = 1000;
			this.pbMotionTrigger.Name = "pbMotionTrigger";
			this.pbMotionTrigger.Size = new Size(100, 18);
			// 
			// OfficeWindow
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(984, 885);
			this.Controls.Add(this.btnDoorbell);
			this.Controls.Add(this.btnConfig);
			this.Controls.Add(this.txtChatOutput);
			this.Controls.Add(this.pbOutgoing);
			this.Controls.Add(this.btnPhone);
			this.Controls.Add(this.btnDocument);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.txtChatInput);
			this.Controls.Add(this.pbIncoming);
			this.Name = "OfficeWindow";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "OfficeWindow";
			this.Load += new EventHandler(this.OfficeWindow_Load);
			this.FormClosed += new FormClosedEventHandler(this.OfficeWindow_FormClosed);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			((ISupportInitialize)(this.pbIncoming)).EndInit();
			((ISupportInitialize)(this.pbOutgoing)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
