using System.Drawing;
using System.Windows.Forms;

namespace MEdiaSpaceCore
{
	/// <summary>
	/// The local configuration dialog: a grid over the connection's office settings.
	/// </summary>
	public class ControlPanel : Form
	{
		/// <summary>
		/// Shows the connection's settings; changes take effect at once.
		/// </summary>
		public ControlPanel(OfficeConnection conn)
		{
			Text = "Office Settings";
			ClientSize = new Size(360, 300);
			PropertyGrid grid = new PropertyGrid();
			grid.Dock = DockStyle.Fill;
			grid.SelectedObject = conn;
			Controls.Add(grid);
		}
	}
}
