using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace MEdiaSpaceCore
{
	/// <summary>
	/// Shows a file transfer's progress, with one button that cancels it or closes the finished one.
	/// </summary>
	public class FileTransferDialog : Form
	{
		private bool autoClose;
		private FileTransfer transfer = null;
		private Label lblFile = new Label();
		private ProgressBar pbProgress = new ProgressBar();
		private Label lblStatus = new Label();
		private Button btnAction = new Button();
		
		/// <summary>
		/// Builds the dialog; with autoClose it closes itself when the transfer is done.
		/// </summary>
		public FileTransferDialog(bool autoClose)
		{
			this.autoClose = autoClose;
			Text = "File Transfer";
			ClientSize = new Size(360, 120);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			lblFile.SetBounds(12, 12, 336, 20);
			pbProgress.SetBounds(12, 36, 336, 20);
			lblStatus.SetBounds(12, 62, 336, 20);
			btnAction.SetBounds(273, 88, 75, 24);
			btnAction.Text = "Cancel";
			btnAction.Click += new EventHandler(btnAction_Click);
			Controls.AddRange(new Control[] { lblFile, pbProgress, lblStatus, btnAction });
		}
		
		/// <summary>The transfer shown; setting it follows its progress.</summary>
		public FileTransfer Transfer
		{
			get { return transfer; }
			set
			{
				transfer = value;
				lblFile.Text = Path.GetFileName(value.DictionaryPath);
				transfer.Changed += new EventHandler(transfer_Changed);
				transfer_Changed(transfer, EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// Shows the transfer's progress and status.
		/// </summary>
		private void transfer_Changed(object sender, EventArgs e)
		{
			pbProgress.Value = transfer.Length > 0 ? (int)Math.Min(100, transfer.Done * 100 / transfer.Length) : 0;
			lblStatus.Text = transfer.Status;
			if(transfer.IsFinished)
			{
				btnAction.Text = "Close";
				if(autoClose)
					Close();
			}
		}
		
		/// <summary>
		/// Closes the dialog, which cancels a running transfer.
		/// </summary>
		private void btnAction_Click(object sender, EventArgs e)
		{
			Close();
		}
		
		/// <summary>
		/// Cancels the transfer when it is still running.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if(transfer != null && !transfer.IsFinished)
				transfer.Cancel("The transfer was cancelled.");
			base.OnFormClosing(e);
		}
	}
}
