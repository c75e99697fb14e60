// Stand-in for the GroupLab.Phidgets library and an InterfaceKit board, which this machine lacks.
// Once AutoAttach is set, lines typed into the office node's standard input drive the board, on its own
// thread: "attach <serial>", "detach", "input <index> <true|false>", "sensor <index> <0-1000>".
// Setting an output prints "output <index> <state>". Without standard input the board stays detached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace GroupLab.Phidgets
{
	/// <summary>Handles a digital input's change.</summary>
	public delegate void BitStateChangeEventHandler(object sender, BitStateChangeEventArgs e);
	/// <summary>Handles a sensor's change.</summary>
	public delegate void IndexSensorChangeEventHandler(object sender, IndexSensorChangeEventArgs e);
	
	/// <summary>A digital input's new state.</summary>
	public class BitStateChangeEventArgs : EventArgs
	{
		/// <summary>The input.</summary>
		public int Index;
		/// <summary>Its state.</summary>
		public bool Value;
	}
	
	/// <summary>A sensor's new value.</summary>
	public class IndexSensorChangeEventArgs : EventArgs
	{
		/// <summary>The sensor.</summary>
		public int Index;
		/// <summary>Its value, 0 to 1000.</summary>
		public int Value;
	}
	
	/// <summary>A digital output of the board.</summary>
	public class InterfaceKitOutput
	{
		private int index;
		private bool state;
		
		/// <summary>Creates the output at the index.</summary>
		public InterfaceKitOutput(int index)
		{
			this.index = index;
		}
		
		/// <summary>The output's state; setting it prints it.</summary>
		public bool State
		{
			get { return state; }
			set
			{
				state = value;
				Console.WriteLine("output " + index + " " + value);
			}
		}
	}
	
	/// <summary>
	/// A simulated InterfaceKit board, driven from standard input.
	/// </summary>
	public class InterfaceKit : IDisposable
	{
		private Thread reader = null;
		private bool disposed = false;
		
		/// <summary>Serials of the boards to use; empty for any.</summary>
		public List<int> FilterSerialNumbers = new List<int>();
		/// <summary>The board's outputs.</summary>
		public InterfaceKitOutput[] Outputs = new InterfaceKitOutput[8];
		
		/// <summary>Raised when a board attaches.</summary>
		public event EventHandler Attach;
		/// <summary>Raised when the board detaches.</summary>
		public event EventHandler Detach;
		/// <summary>Raised when a digital input changes.</summary>
		public event BitStateChangeEventHandler InputChange;
		/// <summary>Raised when a sensor changes.</summary>
		public event IndexSensorChangeEventHandler SensorChange;
		
		/// <summary>Creates a detached board.</summary>
		public InterfaceKit()
		{
			for(int i = 0; i < Outputs.Length; i++)
				Outputs[i] = new InterfaceKitOutput(i);
		}
		
		/// <summary>True while a board is attached.</summary>
		public bool Attached { get; private set; }
		
		/// <summary>Setting it starts reading the board's lines from standard input.</summary>
		public bool AutoAttach
		{
			get { return reader != null; }
			set
			{
				if(!value || reader != null)
					return;
				reader = new Thread(Read);
				reader.IsBackground = true;
				reader.Start(Console.In);
			}
		}
		
		/// <summary>
		/// Acts on each line until the input ends or the board is disposed.
		/// </summary>
		private void Read(object input)
		{
			string line;
			while((line = ((TextReader)input).ReadLine()) != null && !disposed)
			{
				string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				try
				{
					Act(words);
				}
				catch(FormatException)
				{
					Console.WriteLine("board: cannot read \"" + line + "\"");
				}
			}
		}
		
		/// <summary>
		/// Simulates one line's change on the board.
		/// </summary>
		private void Act(string[] words)
		{
			string verb = words.Length > 0 ? words[0] : "";
			if(verb == "attach" && words.Length == 2 && !Attached &&
			   (FilterSerialNumbers.Count == 0 || FilterSerialNumbers.Contains(int.Parse(words[1]))))
			{
				Attached = true;
				if(Attach != null)
					Attach(this, EventArgs.Empty);
			}
			else if(verb == "detach" && Attached)
			{
				Attached = false;
				if(Detach != null)
					Detach(this, EventArgs.Empty);
			}
			else if(verb == "input" && words.Length == 3 && Attached && InputChange != null)
				InputChange(this, new BitStateChangeEventArgs { Index = int.Parse(words[1]), Value = bool.Parse(words[2]) });
			else if(verb == "sensor" && words.Length == 3 && Attached && SensorChange != null)
				SensorChange(this, new IndexSensorChangeEventArgs { Index = int.Parse(words[1]), Value = int.Parse(words[2]) });
		}
		
		/// <summary>Releases the board.</summary>
		public void Dispose()
		{
			disposed = true;
			Attached = false;
		}
	}
}
