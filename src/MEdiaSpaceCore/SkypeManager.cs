using System;
using SkypeClient;

namespace MEdiaSpaceCore
{
	/// <summary>
	/// Places and ends calls to the home node through the Skype client.
	/// </summary>
	public class SkypeManager : IDisposable
	{
		/// <summary>Handles a call starting or ending.</summary>
		public delegate void CallConnectedHandler(bool talking);
		/// <summary>Handles calling becoming available or not.</summary>
		public delegate void CallingAvailableHandler(bool available);
		
		private Client client = new Client();
		private Client.Call call = null;
		
		/// <summary>Raised on the UI thread when a call starts or ends.</summary>
		public event CallConnectedHandler CallConnected;
		/// <summary>Raised, maybe from another thread, when the client's attachment is granted or lost.</summary>
		public event CallingAvailableHandler CallingAvailable;
		
		/// <summary>
		/// Attaches to the client; the target may be null until it is known.
		/// </summary>
		public SkypeManager(string targetUsername)
		{
			TargetUsername = targetUsername;
			client.AttachmentChanged += new AttachmentHandler(client_AttachmentChanged);
			client.CallStatusChanged += new CallStatusHandler(client_CallStatusChanged);
			client.Attach();
		}
		
		/// <summary>The signed-in user's call name.</summary>
		public string CurrentUsername { get { return client.UserName; } }
		
		/// <summary>The call name that StartCall calls.</summary>
		public string TargetUsername { get; set; }
		
		/// <summary>True during a call.</summary>
		public bool IsTalking { get; private set; }
		
		/// <summary>Calls the target.</summary>
		public void StartCall()
		{
			call = client.PlaceCall(TargetUsername);
		}
		
		/// <summary>Ends the call in progress, if any.</summary>
		public void StopCall()
		{
			if(call != null)
				call.Finish();
			call = null;
		}
		
		/// <summary>Stops listening to the client.</summary>
		public void Dispose()
		{
			client.AttachmentChanged -= new AttachmentHandler(client_AttachmentChanged);
			client.CallStatusChanged -= new CallStatusHandler(client_CallStatusChanged);
		}
		
		/// <summary>
		/// Passes on the client's attachment.
		/// </summary>
		private void client_AttachmentChanged(bool attached)
		{
			if(CallingAvailable != null)
				CallingAvailable(attached);
		}
		
		/// <summary>
		/// Passes on a call starting or ending.
		/// </summary>
		private void client_CallStatusChanged(bool inProgress)
		{
			IsTalking = inProgress;
			if(CallConnected != null)
				CallConnected(inProgress);
		}
	}
}
