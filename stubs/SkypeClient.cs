// Stand-in for the Skype client, which this machine lacks: it grants attachment half a second after it is
// asked, from another thread; its signed-in name is the machine user's; a call goes in progress at once.
using System;
using System.Threading;

namespace SkypeClient
{
	/// <summary>Handles the grant or loss of attachment.</summary>
	public delegate void AttachmentHandler(bool attached);
	/// <summary>Handles a call going in progress or ending.</summary>
	public delegate void CallStatusHandler(bool inProgress);
	
	/// <summary>
	/// A simulated client.
	/// </summary>
	public class Client
	{
		/// <summary>Raised from another thread when attachment is granted.</summary>
		public event AttachmentHandler AttachmentChanged;
		/// <summary>Raised when a call starts or ends.</summary>
		public event CallStatusHandler CallStatusChanged;
		
		/// <summary>The signed-in call name.</summary>
		public string UserName { get { return Environment.UserName; } }
		
		/// <summary>Asks to attach; granted a moment later.</summary>
		public void Attach()
		{
			Thread grant = new Thread(delegate()
			{
				Thread.Sleep(500);
				if(AttachmentChanged != null)
					AttachmentChanged(true);
			});
			grant.IsBackground = true;
			grant.Start();
		}
		
		/// <summary>Calls the user; the call is in progress at once.</summary>
		public Call PlaceCall(string user)
		{
			Call call = new Call(this, user);
			call.Raise(true);
			return call;
		}
		
		/// <summary>
		/// A call in progress.
		/// </summary>
		public class Call
		{
			private Client client;
			
			/// <summary>Creates a call to the user.</summary>
			public Call(Client client, string user)
			{
				this.client = client;
				Console.WriteLine("call " + user);
			}
			
			/// <summary>Ends the call.</summary>
			public void Finish()
			{
				Raise(false);
			}
			
			/// <summary>Reports the call's status.</summary>
			internal void Raise(bool inProgress)
			{
				if(client.CallStatusChanged != null)
					client.CallStatusChanged(inProgress);
			}
		}
	}
}
