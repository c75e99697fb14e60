/*
 * Tests each job of the office window end to end. Most tests go through Home.Run, which uses
 * Home's listener as the home node and checks the window's private controls and the messages it
 * sends. Job01_CancelEndsTheProgram and Job14 instead start this assembly as a child process under
 * mono. There, Main runs Program.Main against the given port while a timer plays the user.
 * Parallel runs are disabled because the tests share Settings.Default, Console's input and output,
 * the current directory and Application.OpenForms.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using MEdiaSpaceCore;
using MEdiaSpaceOffice;
using MEdiaSpaceOffice.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of shared/JOBS.md, through OfficeWindow as Program creates it, with the home node played here.
/// </summary>
public class OfficeTests
{
	/// <summary>Run as a child process: the office node as Program starts it, answering the connect dialog.</summary>
	public static void Main(string[] args)
	{
		// args[0] is the scenario, "cancel" or "close", and args[1] is the home listener's port.
		Settings.Default.OfficeIP = "127.0.0.1";
		Settings.Default.OfficePort = int.Parse(args[1]);
		System.Windows.Forms.Timer user = new System.Windows.Forms.Timer();
		user.Interval = 200;
		// Every 200 ms, a visible ConnectDialog is cancelled or accepted as the scenario says.
		// Otherwise, once any FileTransferDialog is open, the window is closed, and Job14 then
		// expects the transfer to be cancelled.
		user.Tick += delegate
		{
			Form dialog = Application.OpenForms.OfType<ConnectDialog>().FirstOrDefault(f => f.Visible);
			if(dialog != null)
				(args[0] == "cancel" ? dialog.CancelButton : dialog.AcceptButton).PerformClick();
			else if(Application.OpenForms.OfType<FileTransferDialog>().Any())
				Application.OpenForms.OfType<OfficeWindow>().First().Close();
		};
		user.Start();
		// Blocks in the program's message loop until the program ends.
		Program.Main();
	}
	
	private static Process Child(string scenario, int port)
	{
		// Runs this assembly under mono, with the scenario and port as arguments; the quotes keep
		// a base directory with spaces as one argument.
		return Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.exe") + "\" " + scenario + " " + port) { UseShellExecute = false });
	}
	
	private static byte[] Jpeg(int width)
	{
		MemoryStream jpeg = new MemoryStream();
		// A blank bitmap 8 pixels high, encoded as JPEG; tests tell such frames apart by their
		// width.
		new Bitmap(width, 8).Save(jpeg, ImageFormat.Jpeg);
		return jpeg.ToArray();
	}
	
	private static bool Shows(Color color, Image image)
	{
		// Only the centre pixel is checked, and ARGB values are compared, so a named colour
		// matches an equal unnamed one.
		return ((Bitmap)image).GetPixel(image.Width / 2, image.Height / 2).ToArgb() == color.ToArgb();
	}
	
	[Fact]
	public void Job01_ConnectRefusesBadAddressRetriesFailedConnectionAndSavesGoodOne()
	{
		Home.Run(home =>
		{
			// Port 1 is saved as the starting setting, so after Reload, a different port can only
			// have come from the window saving it.
			Settings.Default.OfficePort = 1;
			Settings.Default.Save();
			// The bad address is expected to be refused without connecting, so the connect dialog
			// is shown again.
			home.Answers.Enqueue(f => { Home.Field<TextBox>(f, "txtIP").Text = "not.an.address"; f.AcceptButton.PerformClick(); });
			// This is a good address, but on port 1 the connection fails, giving a message box
			// that the next answer closes.
			home.Answers.Enqueue(f => { Home.Field<TextBox>(f, "txtIP").Text = "127.0.0.1"; f.AcceptButton.PerformClick(); });
			home.Answers.Enqueue(f => f.Close());
			home.Answers.Enqueue(f => { Home.Field<NumericUpDown>(f, "nudPort").Value = home.Port; f.AcceptButton.PerformClick(); });
			home.Open(port: 1);
			// Seen gives the order in which the dialogs came: refused, failed, error box, then
			// success.
			Assert.Equal(new[] { "ConnectDialog", "ConnectDialog", "MessageBoxForm", "ConnectDialog" }, home.Seen);
			// Reload drops the in-memory values and reads what was saved.
			Settings.Default.Reload();
			Assert.Equal(home.Port, Settings.Default.OfficePort);
			Assert.StartsWith(Dns.GetHostName() + " (", home.Get<ToolStripStatusLabel>("lblStatus").Text);
			// A video message shows the office node did connect.
			Assert.NotNull(home.Expect("/office/video"));
		});
	}
	
	[Fact]
	public void Job01_CancelEndsTheProgram()
	{
		using(Home home = new Home())
		{
			Process office = Child("cancel", home.Port);
			Assert.True(office.WaitForExit(30000));
			// Nothing pending means the cancelled program ended without connecting.
			Assert.False(home.Listener.Pending());
		}
	}
	
	[Fact]
	public void Job02_VideoShowsCameraSendsJpegsAndShowsHomeFrames()
	{
		Home.Run(home =>
		{
			home.Open();
			Assert.True(Home.Until(() => home.Get<PictureBox>("pbOutgoing").Image != null));
			// The office node's JPEG frames decode to 320 by 240.
			Assert.Equal(new Size(320, 240), new Bitmap(new MemoryStream(home.Expect("/office/video"))).Size);
			home.Send("/home/video", Jpeg(64));
			PictureBox incoming = home.Get<PictureBox>("pbIncoming");
			// A width of 64 tells the home frame apart from anything shown before.
			Assert.True(Home.Until(() => incoming.Image != null && incoming.Image.Width == 64));
		});
	}
	
	[Fact]
	public void Job03_ChatSendsTypedLinesAndColoursEachSender()
	{
		Home.Run(home =>
		{
			home.Open();
			TextBox input = home.Get<TextBox>("txtChatInput");
			RichTextBox output = home.Get<RichTextBox>("txtChatOutput");
			// A Return on whitespace only must send nothing; otherwise the next ExpectText at
			// /chat/office would get it instead of the real line.
			input.Text = "   ";
			Home.Press(input, Keys.Return);
			input.Text = "grüß dich, home";
			Home.Press(input, Keys.Return);
			// The umlaut and ß survive the UTF-8 and base64 round trip.
			Assert.Equal("grüß dich, home", home.ExpectText("/chat/office"));
			Assert.Equal("", input.Text);
			// A line at the office's own path is an echo and must not be shown.
			home.Send("/chat/office", "echo");
			home.Send("/chat/home", "hi");
			home.Send("/chat/bob", "yo");
			Assert.True(Home.Until(() => output.Text.Contains("Bob [")));
			Assert.DoesNotContain("echo", output.Text);
			// The sender is capitalised from the last path part, so "bob" shows as "Bob", and
			// lines appear in the order they arrived.
			Assert.Matches(@"^Office \[.*\]: grüß dich, home\nHome \[.*\]: hi\nBob \[.*\]: yo\n$", output.Text);
			foreach(var line in new[] { Tuple.Create("Office", Color.Purple), Tuple.Create("Home", Color.Blue), Tuple.Create("Bob", Color.Red) })
			{
				// Selects the first letter of each sender's name to read its colour: purple for
				// Office, blue for Home and red for any other sender.
				output.Select(output.Text.IndexOf(line.Item1 + " ["), 1);
				Assert.Equal(line.Item2.ToArgb(), output.SelectionColor.ToArgb());
			}
		});
	}
	
	[Fact]
	public void Job04_CallTurnsButtonRedAndVideoFastThenBack()
	{
		Home.Run(home =>
		{
			home.Open();
			Button phone = home.Get<Button>("btnPhone");
			// Without a Skype target, the click places no call, so the button stays green.
			phone.PerformClick();
			Assert.True(Shows(Color.Green, phone.Image));
			home.Send("/home/skypeuser", "somebody");
			Assert.True(Home.Until(() => home.Get<SkypeManager>("audio").TargetUsername == "somebody"));
			// The client reports a call in progress at once, so the button is red right after the
			// click.
			phone.PerformClick();
			Assert.True(Shows(Color.Red, phone.Image));
			// During a call, at least 5 frames arrive in 2 seconds, but only 1 to 3 arrive once
			// the call ends.
			Assert.True(home.Count("/office/video", 2000) >= 5);
			phone.PerformClick();
			Assert.True(Shows(Color.Green, phone.Image));
			Assert.InRange(home.Count("/office/video", 2000), 1, 3);
		});
	}
	
	[Fact]
	public void Job05_SendFileArrivesWholeAndSecondTransferIsRefused()
	{
		Home.Run(home =>
		{
			home.Open();
			string file = Path.GetTempFileName();
			byte[] content = new byte[150000];
			// The fixed seed gives the same 150000 bytes on each run.
			new Random(5).NextBytes(content);
			File.WriteAllBytes(file, content);
			Action<Form> pick = f =>
			{
				// Fills the open-file dialog's topmost plain ComboBox with the path, then clicks
				// Open; the exact type check leaves out ComboBox subclasses.
				f.Controls.OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => c.Top).First().Text = file;
				f.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
			};
			home.Answers.Enqueue(pick);
			home.Get<Button>("btnDocument").PerformClick();
			string path = "/filetransfer/" + Path.GetFileName(file);
			Assert.Equal(path, home.ExpectText("/filetransfer"));
			Assert.Equal("150000", home.ExpectText(path + "/length"));
			MemoryStream arrived = new MemoryStream();
			// Chunks at the file's path are joined until an empty one ends the file.
			for(byte[] chunk = home.Expect(path); chunk.Length > 0; chunk = home.Expect(path))
				arrived.Write(chunk, 0, chunk.Length);
			Assert.Equal(content, arrived.ToArray());
			// Closing the finished transfer's dialog lets the next transfer start.
			Application.OpenForms.OfType<FileTransferDialog>().Single().Close();
			
			home.Answers.Enqueue(f =>
			{
				// Home announces a file from inside the file dialog and waits until the window
				// opens its transfer. Picking then starts a second transfer, which is refused with
				// a message box that the next answer closes.
				home.Send("/filetransfer", "/filetransfer/incoming.txt");
				Home.Until(() => home.Get<FileTransferDialog>("frmTransfer") != null);
				pick(f);
			});
			home.Answers.Enqueue(f => f.Close());
			home.Get<Button>("btnDocument").PerformClick();
			// Skip(1) passes over the connect dialog answered by Open.
			Assert.Equal(new[] { "DialogForm", "DialogForm", "MessageBoxForm" }, home.Seen.Skip(1));
			// The running transfer is still the incoming one, not the refused file.
			Assert.Equal("/filetransfer/incoming.txt", home.Get<FileTransferDialog>("frmTransfer").Transfer.DictionaryPath);
		});
	}
	
	[Fact]
	public void Job06_ReceiveFileLandsWholeRefusesSecondAndShowsCancel()
	{
		Home.Run(home =>
		{
			// Each run works in a new, empty temporary directory.
			Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
			home.Open();
			home.Send("/filetransfer", "/filetransfer/notes.txt");
			// The length is 11, matching the two chunks "hello " (6 bytes) and "world" (5 bytes);
			// the empty chunk ends the file.
			home.Send("/filetransfer/notes.txt/length", "11");
			home.Send("/filetransfer/notes.txt", "hello ");
			home.Send("/filetransfer/notes.txt", "world");
			home.Send("/filetransfer/notes.txt", "");
			string landed = Path.Combine(Settings.Default.FileTransferFolder, "notes.txt");
			Assert.True(Home.Until(() => home.Get<FileTransferDialog>("frmTransfer") != null && home.Get<FileTransferDialog>("frmTransfer").Transfer.IsFinished));
			Assert.Equal("hello world", File.ReadAllText(landed));
			home.Send("/filetransfer", "/filetransfer/more.txt");
			// A second announcement while the first transfer's dialog is open is cancelled with
			// this reason.
			Assert.Equal("Receiver not ready for more files.", home.ExpectText("/filetransfer/more.txt/cancel"));
			home.Get<FileTransferDialog>("frmTransfer").Close();
			
			home.Send("/filetransfer", "/filetransfer/part.txt");
			// Only 4 bytes are sent before home cancels; the dialog must show home's reason and no
			// partial file may remain.
			home.Send("/filetransfer/part.txt", "half");
			home.Send("/filetransfer/part.txt/cancel", "Home gave up.");
			Assert.True(Home.Until(() => home.Get<FileTransferDialog>("frmTransfer") != null));
			Label status = Home.Field<Label>(home.Get<FileTransferDialog>("frmTransfer"), "lblStatus");
			Assert.True(Home.Until(() => status.Text.Contains("Home gave up.")));
			Assert.False(File.Exists(Path.Combine(Settings.Default.FileTransferFolder, "part.txt")));
		});
	}
	
	[Fact]
	public void Job07_HomePresenceEnablesControlsAndDisarmsScreenSaver()
	{
		Home.Run(home =>
		{
			home.Open();
			Control[] controls = { home.Get<Button>("btnPhone"), home.Get<Button>("btnDocument"), home.Get<Button>("btnDoorbell"),
				home.Get<RichTextBox>("txtChatOutput"), home.Get<TextBox>("txtChatInput") };
			ScreenSaver saver = home.Get<ScreenSaver>("ssaver");
			// Once home is present, the screen saver is disarmed and all five controls are
			// enabled.
			Assert.True(Home.Until(() => !saver.IsActive) && controls.All(c => c.Enabled));
			home.Send("/home/video", Jpeg(8));
			Assert.True(Home.Until(() => home.Get<PictureBox>("pbIncoming").Image != null));
			home.Send("/home/connected", "False");
			// When home is absent, the saver is armed, the controls are disabled and the home
			// picture is cleared.
			Assert.True(Home.Until(() => saver.IsActive && controls.All(c => !c.Enabled) && home.Get<PictureBox>("pbIncoming").Image == null));
			home.Send("/home/connected", "True");
			Assert.True(Home.Until(() => !saver.IsActive && controls.All(c => c.Enabled)));
			// Closing the socket must have the same effect as home saying it is absent.
			home.Leave();
			Assert.True(Home.Until(() => saver.IsActive && controls.All(c => !c.Enabled)));
		});
	}
	
	[Fact]
	public void Job08_DoorTriggerHoldsMotorAndBoardReportsAvailability()
	{
		Home.Run(home =>
		{
			StringWriter board = new StringWriter();
			// Captures console output, where the board prints a line for each output it sets.
			Console.SetOut(board);
			home.Open();
			// Before a board attaches, the door is reported unavailable.
			Assert.Equal("False", home.ExpectText("/office/door/available"));
			home.Board.Add("attach 1");
			Assert.Equal("True", home.ExpectText("/office/door/available"));
			Stopwatch clock = Stopwatch.StartNew();
			home.Send("/office/door", "True");
			Assert.True(Home.Until(() => board.ToString().Contains("output 0 False")));
			// The motor output goes on and then off, between 1.5 and 4 seconds after the trigger.
			Assert.InRange(clock.ElapsedMilliseconds, 1500, 4000);
			// Exactly these two lines; the \r is removed so Windows line endings compare the same.
			Assert.Equal("output 0 True\noutput 0 False\n", board.ToString().Replace("\r", ""));
			home.Board.Add("detach");
			Assert.Equal("False", home.ExpectText("/office/door/available"));
			home.Send("/office/door", "True");
			// With the board detached, a trigger must print nothing more within 500 ms.
			Home.Until(() => false, 500);
			Assert.Equal("output 0 True\noutput 0 False\n", board.ToString().Replace("\r", ""));
		});
	}
	
	[Fact]
	public void Job09_DoorbellButtonAndBoardInputRingHome()
	{
		Home.Run(home =>
		{
			home.Open();
			home.Get<Button>("btnDoorbell").PerformClick();
			Assert.Equal("True", home.ExpectText("/home/doorbell"));
			home.Board.Add("attach 1");
			// Input 3 and a release of input 0 must not ring, so exactly one more doorbell comes,
			// and none in the next 500 ms.
			home.Board.Add("input 3 true");
			home.Board.Add("input 0 true");
			home.Board.Add("input 0 false");
			Assert.Equal("True", home.ExpectText("/home/doorbell"));
			Assert.Throws<TimeoutException>(() => home.Expect("/home/doorbell", 500));
		});
	}
	
	[Fact]
	public void Job10_OfficeDoorbellFlashesWindow()
	{
		Home.Run(home =>
		{
			home.Open();
			Color normal = home.Window.BackColor;
			home.Send("/office/doorbell", "False");
			// A False doorbell must leave the colour alone for 700 ms; a True one changes it and
			// then changes it back.
			Assert.False(Home.Until(() => home.Window.BackColor != normal, 700));
			home.Send("/office/doorbell", "True");
			Assert.True(Home.Until(() => home.Window.BackColor != normal));
			Assert.True(Home.Until(() => home.Window.BackColor == normal));
		});
	}
	
	[Fact]
	public void Job11_MotionAboveThresholdTriggersAndQuietResets()
	{
		Home.Run(home =>
		{
			home.Open();
			// The private motion timeout is shortened so the reset after quiet comes within the
			// wait.
			home.Get<System.Windows.Forms.Timer>("tmrMotionTimeout").Interval = 500;
			home.Board.Add("attach 1");
			home.Board.Add("sensor 0 800");
			Assert.Equal("True", home.ExpectText("/office/motion"));
			Assert.True(Home.Until(() => home.Get<ToolStripStatusLabel>("lblMotionTrigger").Available));
			// The progress bar shows the raw sensor value.
			Assert.Equal(800, home.Get<ToolStripProgressBar>("pbMotionTrigger").Value);
			// While motion is triggered, video runs fast: at least 5 frames in 2 seconds, then 1
			// to 3 once it resets.
			Assert.True(home.Count("/office/video", 2000) >= 5);
			home.Board.Add("sensor 0 100");
			Assert.Equal("False", home.ExpectText("/office/motion"));
			Assert.True(Home.Until(() => !home.Get<ToolStripStatusLabel>("lblMotionTrigger").Available));
			Assert.InRange(home.Count("/office/video", 2000), 1, 3);
		});
	}
	
	[Fact]
	public void Job12_ControlPanelShowsSettingsAndThresholdTakesEffect()
	{
		Home.Run(home =>
		{
			home.Open();
			home.Answers.Enqueue(f =>
			{
				PropertyGrid grid = f.Controls.OfType<PropertyGrid>().Single();
				// Walks up to the grid's root item, then sets OfficeMotionThreshold in the first
				// category to 900 through its property descriptor.
				GridItem root = grid.SelectedGridItem;
				while(root.Parent != null)
					root = root.Parent;
				root.GridItems[0].GridItems["OfficeMotionThreshold"].PropertyDescriptor.SetValue(grid.SelectedObject, 900);
				f.Close();
			});
			home.Get<Button>("btnConfig").PerformClick();
			home.Board.Add("attach 1");
			home.Board.Add("sensor 0 800");
			// With a threshold of 900, a reading of 800 must not trigger within 1 second, while
			// 950 does.
			Assert.False(Home.Until(() => home.Get<ToolStripStatusLabel>("lblMotionTrigger").Available, 1000));
			home.Board.Add("sensor 0 950");
			Assert.Equal("True", home.ExpectText("/office/motion"));
		});
	}
	
	[Fact]
	public void Job13_ScreenSaverBlanksWhenArmedAndGoesOnKeyOrHome()
	{
		Home.Run(home =>
		{
			home.Open();
			ScreenSaver saver = home.Get<ScreenSaver>("ssaver");
			// The saver's private timer is shortened to 300 ms so the blank form appears quickly.
			Home.Field<System.Windows.Forms.Timer>(saver, "timer").Interval = 300;
			home.Send("/home/connected", "False");
			Assert.True(Home.Until(() => Home.Field<Form>(saver, "blank") != null));
			Form blank = Home.Field<Form>(saver, "blank");
			Assert.True(blank.Visible && blank.BackColor == Color.Black);
			Home.Press(blank, Keys.Space);
			// A key press disposes the blank form and clears the field, but the saver stays armed,
			// so a new one comes back.
			Assert.True(blank.IsDisposed && Home.Field<Form>(saver, "blank") == null);
			Assert.True(Home.Until(() => Home.Field<Form>(saver, "blank") != null));
			blank = Home.Field<Form>(saver, "blank");
			home.Send("/home/connected", "True");
			// Home's presence disposes the blank form, and none comes back within 1 second.
			Assert.True(Home.Until(() => blank.IsDisposed));
			Assert.False(Home.Until(() => Home.Field<Form>(saver, "blank") != null, 1000));
		});
	}
	
	[Fact]
	public void Job14_CloseCancelsTransferAndEndsConnection()
	{
		using(Home home = new Home())
		{
			Process office = Child("close", home.Port);
			// Window is null here, so Join only accepts the child and says home is present.
			home.Join();
			// The announcement opens a transfer dialog in the child, and its timer then closes the
			// window.
			home.Send("/filetransfer", "/filetransfer/big.bin");
			// 20 seconds leaves time for the child to start under mono.
			Assert.Equal("Office node is shutting down.", home.ExpectText("/filetransfer/big.bin/cancel", 20000));
			// The "closed" marker shows the child ended the connection.
			home.Expect("closed", 10000);
			Assert.True(office.WaitForExit(10000));
		}
	}
}
