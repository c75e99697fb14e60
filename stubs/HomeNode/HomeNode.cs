// Stand-in for the home node, another program that this machine lacks. It listens on loopback at the port
// given (default 5000), sends "/home/connected True" when the office node connects, prints each message as
// "path value" and sends each typed line "path value" as a message; a value "@file" sends that file's bytes.
// A value that isn't short printable text, or a file transfer's chunk, goes to a file named after its path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HomeNode
{
	/// <summary>
	/// The home node stand-in.
	/// </summary>
	public static class Program
	{
		private static HashSet<string> transfers = new HashSet<string>();
		
		/// <summary>
		/// Serves one office node at a time.
		/// </summary>
		public static void Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 5000);
			listener.Start();
			Console.WriteLine("listening on " + listener.LocalEndpoint);
			Stream stream = null;
			new Thread(delegate()
			{
				while(true)
				{
					TcpClient client = listener.AcceptTcpClient();
					Console.WriteLine("office connected");
					stream = client.GetStream();
					Send(stream, "/home/connected", Encoding.UTF8.GetBytes("True"));
					Print(new StreamReader(stream));
					Console.WriteLine("office left");
				}
			}) { IsBackground = true }.Start();
			string line;
			while((line = Console.ReadLine()) != null)
			{
				int space = line.IndexOf(' ');
				string path = space < 0 ? line : line.Substring(0, space);
				string value = space < 0 ? "" : line.Substring(space + 1);
				byte[] data = value.StartsWith("@") ? File.ReadAllBytes(value.Substring(1)) : Encoding.UTF8.GetBytes(value);
				if(stream != null && path != "")
					Send(stream, path, data);
			}
		}
		
		/// <summary>
		/// Sends one message.
		/// </summary>
		private static void Send(Stream stream, string path, byte[] data)
		{
			byte[] line = Encoding.UTF8.GetBytes(path + " " + Convert.ToBase64String(data) + "\n");
			try
			{
				lock(stream)
					stream.Write(line, 0, line.Length);
			}
			catch(IOException ex)
			{
				Console.WriteLine("not sent: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Prints each message until the connection closes.
		/// </summary>
		private static void Print(StreamReader reader)
		{
			string line;
			try
			{
				while((line = reader.ReadLine()) != null)
				{
					int space = line.IndexOf(' ');
					string path = space < 0 ? line : line.Substring(0, space);
					byte[] data = space < 0 ? new byte[0] : Convert.FromBase64String(line.Substring(space + 1));
					string text = Encoding.UTF8.GetString(data);
					string file = path.Trim('/').Replace('/', '_');
					if(path.EndsWith("/length"))
					{
						transfers.Add(path.Substring(0, path.Length - 7));
						File.Delete(file.Substring(0, file.Length - 7));
					}
					if(transfers.Contains(path) || text.Length > 200 || text.Any(c => char.IsControl(c) || c == '\uFFFD'))
					{
						using(FileStream fs = new FileStream(file, transfers.Contains(path) ? FileMode.Append : FileMode.Create))
							fs.Write(data, 0, data.Length);
						text = data.Length + " bytes in " + file;
					}
					Console.WriteLine(path + " " + text);
				}
			}
			catch(IOException)
			{
				// The office node went away.
			}
		}
	}
}
