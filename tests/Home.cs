/*
 * Plays the home node on a loopback TCP listener whose messages are lines of a path, a space and a
 * base64 payload. A background thread reads them into a blocking queue, which Expect and Count
 * drain while pumping Windows Forms events. Run executes a test on an STA thread and rethrows its
 * failure on the caller's thread. Open points the settings at the listener, feeds Board's lines to
 * the board as standard input, and starts a timer that answers modal dialogs from Answers in
 * order. It then shows the window and joins. Reflection reaches the window's private fields and
 * OnKeyDown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MEdiaSpaceOffice;
using MEdiaSpaceOffice.Properties;

/// <summary>
/// Plays the home node on loopback, and the user and the board at the office node.
/// </summary>
public class Home : IDisposable
{
	/// <summary>
	/// Port 0 lets the system pick a free port, which Port reads back once the listener has
	/// started.
	/// </summary>
	public TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
	public OfficeWindow Window;
	public BlockingCollection<string> Board = new BlockingCollection<string>();
	/// <summary>
	/// Each entry answers one modal dialog, in the order the dialogs appear; Seen records the type
	/// name of each dialog answered.
	/// </summary>
	public Queue<Action<Form>> Answers = new Queue<Action<Form>>();
	public List<string> Seen = new List<string>();
	private TcpClient client;
	private System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer();
	/// <summary>
	/// Read fills it with path and payload pairs, and a last "closed" entry once the connection
	/// ends.
	/// </summary>
	private BlockingCollection<KeyValuePair<string, byte[]>> received = new BlockingCollection<KeyValuePair<string, byte[]>>();
	
	public Home()
	{
		Listener.Start();
	}
	
	public int Port { get { return ((IPEndPoint)Listener.LocalEndpoint).Port; } }
	
	public static void Run(Action<Home> test)
	{
		Exception error = null;
		// The window and its dialogs need an STA thread, and Home is created and disposed on that
		// same thread.
		Thread ui = new Thread(delegate()
		{
			using(Home home = new Home())
			{
				try { test(home); }
				catch(Exception ex) { error = ex; }
			}
		});
		ui.SetApartmentState(ApartmentState.STA);
		ui.Start();
		ui.Join();
		// Capture keeps the original stack trace, so xunit reports the assertion that failed
		// inside the test.
		if(error != null)
			ExceptionDispatchInfo.Capture(error).Throw();
	}
	
	/// <summary>Opens the office window as Program does, answering its dialogs, and joins as the home node.</summary>
	public void Open(int port = 0)
	{
		Settings.Default.OfficeIP = "127.0.0.1";
		Settings.Default.OfficePort = port == 0 ? Port : port;
		// When the test queued nothing, the first dialog, the connect dialog, is simply accepted.
		if(Answers.Count == 0)
			Answers.Enqueue(f => f.AcceptButton.PerformClick());
		// Set before the window exists, so the board, which reads Console.In once AutoAttach is
		// set, takes its lines from Board.
		Console.SetIn(new Feed(Board));
		answerer.Interval = 100;
		answerer.Tick += delegate { Answer(); };
		answerer.Start();
		Window = new OfficeWindow();
		Window.Show();
		Join();
	}
	
	private void Answer()
	{
		// Takes the newest visible modal form, so a message box over a dialog is answered before
		// the dialog under it.
		Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
		if(dialog == null || Answers.Count == 0)
			return;
		// An answer may open another modal dialog or pump events itself, so the timer is paused to
		// keep Answer from re-entering.
		answerer.Stop();
		Seen.Add(dialog.GetType().Name);
		Answers.Dequeue()(dialog);
		answerer.Start();
	}
	
	/// <summary>Accepts the office node and says the home node is present.</summary>
	public void Join()
	{
		// Polling keeps events pumping while the office node connects; after 10 seconds the test
		// fails.
		if(!Until(() => Listener.Pending(), 10000))
			throw new TimeoutException("the office node did not connect");
		client = Listener.AcceptTcpClient();
		new Thread(Read) { IsBackground = true }.Start(new StreamReader(client.GetStream()));
		Send("/home/connected", "True");
		// When Open created a window, this waits until btnDocument is enabled. A child-process
		// test has no window here, so there is nothing to wait for.
		Until(() => Window == null || Get<Button>("btnDocument").Enabled);
	}
	
	private void Read(object reader)
	{
		string line;
		try
		{
			while((line = ((StreamReader)reader).ReadLine()) != null)
			{
				// An empty payload encodes as "" and decodes to an empty array, which file
				// transfers use to mark their end.
				string[] parts = line.Split(' ');
				received.Add(new KeyValuePair<string, byte[]>(parts[0], Convert.FromBase64String(parts[1])));
			}
		}
		catch(IOException) { }
		received.Add(new KeyValuePair<string, byte[]>("closed", new byte[0]));
	}
	
	public void Send(string path, string value)
	{
		Send(path, Encoding.UTF8.GetBytes(value));
	}
	
	public void Send(string path, byte[] data)
	{
		// For example, Send("/home/connected", "True") writes "/home/connected VHJ1ZQ==\n".
		byte[] line = Encoding.UTF8.GetBytes(path + " " + Convert.ToBase64String(data) + "\n");
		client.GetStream().Write(line, 0, line.Length);
	}
	
	/// <summary>Waits, keeping the window live, for the next message at the path, passing over others.</summary>
	public byte[] Expect(string path, int ms = 5000)
	{
		Stopwatch clock = Stopwatch.StartNew();
		KeyValuePair<string, byte[]> message;
		while(clock.ElapsedMilliseconds < ms)
		{
			Application.DoEvents();
			// Messages at other paths are taken and dropped, so a later Expect cannot see them.
			if(received.TryTake(out message, 10) && message.Key == path)
				return message.Value;
		}
		throw new TimeoutException("no message at " + path);
	}
	
	public string ExpectText(string path, int ms = 5000)
	{
		return Encoding.UTF8.GetString(Expect(path, ms));
	}
	
	/// <summary>Counts the messages at the path over a while, after dropping those before.</summary>
	public int Count(string path, int ms)
	{
		KeyValuePair<string, byte[]> message;
		// Draining first means only messages that arrive during the wait are counted.
		while(received.TryTake(out message)) { }
		Until(() => false, ms);
		// Enumerating the collection leaves its items in place.
		return received.Count(m => m.Key == path);
	}
	
	/// <summary>Keeps the window live until the condition holds or the time is up.</summary>
	public static bool Until(Func<bool> condition, int ms = 5000)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while(!condition() && clock.ElapsedMilliseconds < ms)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		// The condition is checked once more, so it still counts if it became true just as time
		// ran out.
		return condition();
	}
	
	public T Get<T>(string name)
	{
		return Field<T>(Window, name);
	}
	
	public static T Field<T>(object owner, string name)
	{
		return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
	}
	
	public static void Press(Control control, Keys key)
	{
		// OnKeyDown is protected, so it is invoked to raise KeyDown as if the key were pressed,
		// without focus or a real keystroke.
		typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(key) });
	}
	
	public void Leave()
	{
		if(client != null)
			client.Close();
	}
	
	public void Dispose()
	{
		Leave();
		Listener.Stop();
		answerer.Dispose();
		if(Window != null)
			Window.Dispose();
	}
	
	private class Feed : TextReader
	{
		private BlockingCollection<string> lines;
		public Feed(BlockingCollection<string> lines) { this.lines = lines; }
		/// <summary>
		/// Blocks the board's reader thread until the test adds a line to Board.
		/// </summary>
		public override string ReadLine() { return lines.Take(); }
	}
}
