// Stand-in for the VectorDraw canvas control and its render (painting a document with GDI+).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using Matrix = VectorDraw.Geometry.Matrix;

namespace VectorDraw.Render
{
	// Paints figures: current world->screen matrix, colour, width, dashing.
	public class vdRender
	{
		public vdRender(Graphics g, Matrix worldToScreen) { Graphics = g; Matrix = worldToScreen; }
		public Graphics Graphics { get; }
		public Matrix Matrix { get; set; }
		public Color Color { get; set; } = Color.Black;
		public float PenWidth { get; set; } = 1f;
		public bool Dashed { get; set; }
		public PointF ToScreen(gPoint p) { var s = Matrix.Transform(p); return new PointF((float)s.x, (float)s.y); }
		public void DrawLines(IList<gPoint> pts)
		{
			if (pts.Count < 2) return;
			using (var pen = new Pen(Color, PenWidth) { DashStyle = Dashed ? DashStyle.Dash : DashStyle.Solid })
				Graphics.DrawLines(pen, pts.Select(ToScreen).ToArray());
		}
		// Text with its baseline-left corner at p, height in world units.
		public void DrawText(string text, gPoint p, double height)
		{
			float px = (float)(height * Math.Sqrt(Math.Abs(Matrix.Determinant)));
			if (px < 3 || string.IsNullOrEmpty(text)) return;
			var s = ToScreen(p);
			using (var f = new Font(FontFamily.GenericSansSerif, Math.Min(px, 500f), GraphicsUnit.Pixel))
			using (var b = new SolidBrush(Color))
				Graphics.DrawString(text, f, b, s.X, s.Y - px * 1.15f);
		}
	}
}

namespace VectorDraw.Professional.Control
{
	using VectorDraw.Render;

	// Shows a document's active layout fitted to the control; feeds the document's input queue.
	public class vdCanvas : System.Windows.Forms.Control
	{
		const int Gap = 12, StatusHeight = 20, GripSize = 7;
		vdDocument m_Doc;
		Matrix m_W2S = new Matrix(), m_S2W = new Matrix();
		vdFigure m_DragFig; int m_DragGrip = -1; Point m_Mouse, m_Down;
		bool m_Painting;

		public vdCanvas()
		{
			DoubleBuffered = true; BackColor = Color.White;
			SetStyle(ControlStyles.Selectable, true);
		}
		public vdDocument Document
		{
			get { return m_Doc; }
			set
			{
				if (m_Doc != null) m_Doc.Changed -= Doc_Changed;
				m_Doc = value;
				if (m_Doc != null) m_Doc.Changed += Doc_Changed;
				ZoomExtents();
			}
		}
		// Painting has no side effects: the view is fitted here, and requests made while painting are dropped.
		void Doc_Changed(object sender, EventArgs e)
		{
			if (m_Painting) return;
			if (!m_Doc.InAction && m_DragFig == null) Fit();
			Invalidate();
		}
		// A command still waiting for input when the canvas goes away is cancelled.
		protected override void Dispose(bool disposing)
		{
			if (disposing && m_Doc != null && m_Doc.InAction) m_Doc.Input.EnqueueEscape();
			base.Dispose(disposing);
		}
		protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); ZoomExtents(); }

		public gPoint ScreenToWorld(Point p) { return m_S2W.Transform(new gPoint(p.X, p.Y)); }
		public PointF WorldToScreen(gPoint p) { var s = m_W2S.Transform(p); return new PointF((float)s.x, (float)s.y); }

		bool Shown(vdFigure f) { return !f.Deleted && f.Visible && (f.Layer == null || !(f.Layer.Frozen || f.Layer.Deleted)); }
		public void ZoomExtents() { Fit(); Invalidate(); }
		// Fits the visible figures into the control (y axis up).
		void Fit()
		{
			var box = new Box();
			if (m_Doc != null)
			{
				foreach (var f in m_Doc.ActiveLayOut.Entities) if (Shown(f)) box.AddBox(f.GetBoundingBox());
				if (m_Doc.ActionFigure != null) box.AddBox(m_Doc.ActionFigure.GetBoundingBox());
			}
			if (box.IsEmpty) { box.AddPoint(new gPoint(0, 0)); box.AddPoint(new gPoint(100, 100)); }
			double w = Math.Max(box.Width, 1e-9), h = Math.Max(box.Height, 1e-9);
			double s = Math.Min(Math.Max(1, Width - 2 * Gap) / w, Math.Max(1, Height - 2 * Gap - StatusHeight) / h);
			if (box.Width == 0 && box.Height == 0) s = 1;
			m_W2S = new Matrix().TranslateMatrix(-(box.Min.x + box.Max.x) / 2, -(box.Min.y + box.Max.y) / 2).ScaleMatrix(s, -s).TranslateMatrix(Width / 2d, (Height - StatusHeight) / 2d);
			m_S2W = m_W2S.GetInvertion();
			if (m_Doc != null) m_Doc.PixelSize = 1 / s;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (m_Doc == null) return;
			m_Painting = true;
			try { Draw(e.Graphics); }
			finally { m_Painting = false; }
		}
		void Draw(Graphics g)
		{
			g.SmoothingMode = SmoothingMode.AntiAlias;
			var r = new vdRender(g, m_W2S);
			foreach (var f in m_Doc.ActiveLayOut.Entities)
			{
				if (!Shown(f)) continue;
				bool grips = m_Doc.GripSelection.Contains(f);
				PaintFigure(r, f, f.Highlight, grips);
				if (grips) foreach (var p in f.GetGripPoints())
				{
					var s = r.ToScreen(p);
					g.FillRectangle(Brushes.Blue, s.X - GripSize / 2f, s.Y - GripSize / 2f, GripSize, GripSize);
				}
			}
			if (m_Doc.ActionFigure != null) PaintFigure(r, m_Doc.ActionFigure, false, true);
			if (m_DragFig != null)
				using (var pen = new Pen(Color.Blue) { DashStyle = DashStyle.Dot })
					g.DrawLine(pen, WorldToScreen(m_DragFig.GetGripPoints()[m_DragGrip]), m_Mouse);
			if (!string.IsNullOrEmpty(m_Doc.ToolTipText))
			{
				var rc = new Rectangle(0, Height - StatusHeight, Width, StatusHeight);
				g.FillRectangle(SystemBrushes.Info, rc);
				TextRenderer.DrawText(g, m_Doc.ToolTipText, Font, rc, SystemColors.InfoText, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
			}
		}
		static void PaintFigure(vdRender r, vdFigure f, bool highlight, bool dashed)
		{
			var lay = f.Layer;
			r.Color = highlight ? Color.OrangeRed : !f.PenColor.ByLayer || lay == null ? f.PenColor.SystemColor : lay.PenColor.SystemColor;
			r.PenWidth = (lay == null ? 1f : lay.PenWidth) + (highlight ? 2f : 0f);
			r.Dashed = dashed;
			f.Draw(r);
		}

		protected override bool IsInputKey(Keys k) { return k == Keys.Enter || k == Keys.Escape || base.IsInputKey(k); }
		protected override void OnKeyDown(KeyEventArgs e)
		{
			var k = e.KeyCode;
			if (m_Doc == null || !m_Doc.InAction || !(k == Keys.Enter || k == Keys.Escape || k >= Keys.A && k <= Keys.Z)) { base.OnKeyDown(e); return; }
			if (k == Keys.Enter) m_Doc.Input.EnqueueEnter();
			else if (k == Keys.Escape) m_Doc.Input.EnqueueEscape();
			else m_Doc.Input.EnqueueKey(k.ToString());
			e.Handled = true;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			base.OnMouseDown(e);
			if (m_Doc == null) return;
			var w = ScreenToWorld(e.Location);
			if (m_Doc.InAction)
			{
				if (e.Button == MouseButtons.Left) m_Doc.Input.EnqueuePoint(w, e.Location);
				else if (e.Button == MouseButtons.Right) m_Doc.Input.EnqueueRightClick();
				return;
			}
			if (e.Button != MouseButtons.Left) return;
			foreach (var f in m_Doc.GripSelection)
			{
				var gp = f.GetGripPoints();
				for (int i = 0; i < gp.Length; i++)
				{
					var s = WorldToScreen(gp[i]);
					if (Math.Abs(s.X - e.X) <= GripSize && Math.Abs(s.Y - e.Y) <= GripSize) { m_DragFig = f; m_DragGrip = i; m_Mouse = m_Down = e.Location; return; }
				}
			}
			m_Doc.CursorPos = w;
			m_Doc.RaiseMouseDown(e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (m_DragFig != null) { m_Mouse = e.Location; Invalidate(); }
		}
		// Dropping a dragged grip moves it, unless a before-modify handler cancels.
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			var f = m_DragFig; int i = m_DragGrip;
			m_DragFig = null; m_DragGrip = -1;
			if (f == null || e.Location == m_Down) { Invalidate(); return; }
			var p = ScreenToWorld(e.Location);
			string prop = f.GripPropertyName(i);
			if (!m_Doc.RaiseBeforeModify(f, prop, p))
			{
				f.MoveGripPoint(i, p);
				m_Doc.RaiseAfterModify(f, prop);
			}
			m_Doc.Redraw();
		}
	}
}
