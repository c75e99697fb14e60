using System.Drawing;
using System.Resources;

namespace MEdiaSpaceOffice.Properties
{
	/// <summary>
	/// The office node's images, from Resources.resx.
	/// </summary>
	public static class Resources
	{
		private static ResourceManager manager = new ResourceManager("MEdiaSpaceOffice.Properties.Resources", typeof(Resources).Assembly);
		
		/// <summary>The phone button during a call.</summary>
		public static Bitmap redphone_large { get { return (Bitmap)manager.GetObject("redphone_large"); } }
		
		/// <summary>The phone button when no call is in progress.</summary>
		public static Bitmap greenphone_large { get { return (Bitmap)manager.GetObject("greenphone_large"); } }
		
		/// <summary>The document button.</summary>
		public static Bitmap document_large { get { return (Bitmap)manager.GetObject("document_large"); } }
	}
}
