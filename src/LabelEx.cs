/*
 * Draws the Info text centred in the control and turned by Angle degrees about the control's
 * centre. The setters only store the value, so a change shows at the next paint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BelneVel.EscDiagnosis
{
	public class LabelEx : UserControl
	{
		private string text = null;
		public string Info
		{
			get { return text; }
			set { text = value; }
		}
		private float angle = 0.0F;
		public float Angle 
		{
			get {return angle;}
			set {angle = value;}
		}
		public LabelEx()
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Size s = this.Size; 
			Point pt = new Point(s.Width / 2, s.Height / 2); 
			// The origin moves to the centre before rotating so the text turns about that point;
			// drawing at (0, 0) with centred alignment then centres it there.
			e.Graphics.TranslateTransform(pt.X, pt.Y); 
			e.Graphics.RotateTransform(angle); 
			StringFormat sf = new StringFormat(StringFormatFlags.NoClip); 
			sf.Alignment = StringAlignment.Center; 
			sf.LineAlignment = StringAlignment.Center; 
			e.Graphics.DrawString(text, Font, Brushes.Black, 0.0F, 0.0F, sf); 
			sf.Dispose();
		}
	}
}
