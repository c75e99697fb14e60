using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using MEdiaSpaceOffice.Properties;

namespace MEdiaSpaceOffice
{
	/// <summary>
	/// Asks for the home node's IP address and port, prefilled from the settings.
	/// </summary>
	public class ConnectDialog : Form
	{
		private TextBox txtIP = new TextBox();
		private NumericUpDown nudPort = new NumericUpDown();
		private Label lblError = new Label();
		private Button btnOK = new Button();
		private Button btnCancel = new Button();
		
		/// <summary>
		/// Builds the dialog.
		/// </summary>
		public ConnectDialog()
		{
			Text = "Connect to the home node";
			ClientSize = new Size(300, 110);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			Label lblIP = new Label();
			lblIP.Text = "IP address:";
			lblIP.SetBounds(12, 15, 70, 20);
			txtIP.SetBounds(90, 12, 198, 20);
			txtIP.Text = Settings.Default.OfficeIP;
			Label lblPort = new Label();
			lblPort.Text = "Port:";
			lblPort.SetBounds(12, 41, 70, 20);
			nudPort.SetBounds(90, 38, 80, 20);
			nudPort.Maximum = 65535;
			nudPort.Value = Settings.Default.OfficePort;
			lblError.SetBounds(12, 82, 120, 20);
			lblError.ForeColor = Color.Red;
			btnOK.SetBounds(132, 78, 75, 24);
			btnOK.Text = "OK";
			btnOK.Click += new EventHandler(btnOK_Click);
			btnCancel.SetBounds(213, 78, 75, 24);
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { lblIP, txtIP, lblPort, nudPort, lblError, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}
		
		/// <summary>The chosen IP address.</summary>
		public IPAddress SelectedIP { get; private set; }
		
		/// <summary>The chosen port.</summary>
		public int SelectedPort { get { return (int)nudPort.Value; } }
		
		/// <summary>
		/// Accepts a valid IP address, or says it is not one and stays open.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			IPAddress ip;
			if(IPAddress.TryParse(txtIP.Text.Trim(), out ip))
			{
				SelectedIP = ip;
				DialogResult = DialogResult.OK;
			}
			else
			{
				lblError.Text = "Not an IP address.";
			}
		}
	}
}
