/*
 * A PictureBox whose constructor creates a component container and turns on user painting with
 * optimised double buffering, so every paint is drawn off-screen inside the paint message.
 * Dispose(true) disposes that container before the base control.
 */
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SeeYouStructure
{
	public class CUPictureBox : PictureBox
	{
		public CUPictureBox() : base()
		{
			InitializeComponent();

			// Enable user painting with double buffering
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		#region ComponentsDesignerCode
		private System.ComponentModel.IContainer components;
		#endregion
		#region ComponentCleanCode
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				if (components != null)
					components.Dispose();
			base.Dispose(disposing);
		}
		#endregion
		#region WindowIO
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
