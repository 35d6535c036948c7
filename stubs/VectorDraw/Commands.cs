// Stand-in for VectorDraw user commands (CommandAction): nested message loops fed by one input queue.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;

namespace VectorDraw.Professional.vdObjects
{
	public enum UserInputKind { Point, Enter, Escape, RightClick, Key }
	public class UserInput
	{
		public UserInputKind Kind;
		public gPoint Point;
		public Point Screen;
		public string Key;
	}

	// User input for commands: the canvas feeds it from mouse and keys, tests fill it directly.
	public class UserInputQueue
	{
		readonly Queue<UserInput> m_Items = new Queue<UserInput>();
		public int Count { get { return m_Items.Count; } }
		public void Clear() { m_Items.Clear(); }
		public void EnqueuePoint(double x, double y) { EnqueuePoint(new gPoint(x, y), Point.Empty); }
		public void EnqueuePoint(gPoint p, Point screen) { m_Items.Enqueue(new UserInput { Kind = UserInputKind.Point, Point = p, Screen = screen }); }
		public void EnqueueEnter() { m_Items.Enqueue(new UserInput { Kind = UserInputKind.Enter }); }
		public void EnqueueEscape() { m_Items.Enqueue(new UserInput { Kind = UserInputKind.Escape }); }
		public void EnqueueRightClick() { m_Items.Enqueue(new UserInput { Kind = UserInputKind.RightClick }); }
		public void EnqueueKey(string key) { m_Items.Enqueue(new UserInput { Kind = UserInputKind.Key, Key = key }); }
		public UserInput Dequeue() { return m_Items.Count == 0 ? null : m_Items.Dequeue(); }
	}

	public class vdCommandAction
	{
		readonly vdDocument m_Doc;
		internal vdCommandAction(vdDocument doc) { m_Doc = doc; }

		// Runs a command: step gets each input and returns null to go on, or the command's result.
		bool Run(Func<UserInput, bool?> step)
		{
			if (m_Doc.InAction) return false;
			m_Doc.InAction = true;
			try
			{
				while (true)
				{
					var u = m_Doc.Input.Dequeue();
					if (u == null) { Application.DoEvents(); Thread.Sleep(10); continue; }
					if (u.Kind == UserInputKind.Point) m_Doc.CursorPos = u.Point;
					if (u.Kind == UserInputKind.Escape) return false;
					var r = step(u);
					if (r.HasValue) return r.Value;
				}
			}
			finally { m_Doc.InAction = false; m_Doc.ActionFigure = null; m_Doc.Redraw(); }
		}
		static bool Ends(UserInput u) { return u.Kind == UserInputKind.Enter || u.Kind == UserInputKind.RightClick; }

		public bool GetPoint(out gPoint p)
		{
			gPoint r = null;
			bool ok = Run(u => u.Kind == UserInputKind.Point ? (r = u.Point) != null : Ends(u) ? false : (bool?)null);
			p = r;
			return ok;
		}

		// Polyline by clicks; "A"/"L" switch the next segments to tangent arcs / lines; Enter ends.
		public bool CmdPolyLine(object unused)
		{
			var pl = new vdPolyline { Document = m_Doc, Layer = m_Doc.ActiveLayer };
			bool arc = false;
			m_Doc.ActionFigure = pl;
			return Run(u =>
			{
				var v = pl.VertexList;
				if (u.Kind == UserInputKind.Key) arc = string.Equals(u.Key, "A", StringComparison.OrdinalIgnoreCase) || (arc && !string.Equals(u.Key, "L", StringComparison.OrdinalIgnoreCase));
				else if (u.Kind == UserInputKind.Point && (v.Count == 0 || v[v.Count - 1].Distance2D(u.Point) > 0))
				{
					if (arc && v.Count > 0) v[v.Count - 1].bulge = TangentBulge(v, u.Point);
					v.Add(new Vertex(u.Point));
					m_Doc.Redraw();
				}
				else if (Ends(u)) { if (v.Count < 2) return false; m_Doc.ActiveLayOut.Entities.Add(pl); return true; }
				return null;
			});
		}
		// Bulge of an arc from the last vertex to p that continues the previous segment's direction (a half circle if none).
		static double TangentBulge(Vertexes v, gPoint p)
		{
			if (v.Count < 2) return 1d;
			Vertex a = v[v.Count - 2], b = v[v.Count - 1];
			double t = Math.Atan2(b.y - a.y, b.x - a.x) + 2 * Math.Atan(a.bulge);
			double d = Math.Atan2(p.y - b.y, p.x - b.x) - t;
			d = Math.Atan2(Math.Sin(d), Math.Cos(d));
			return Math.Tan(d / 2);
		}

		// Each click sets CursorPos and raises vdMouseDown for the program; Enter ends (true).
		public bool CmdSelect(string mode)
		{
			return Run(u =>
			{
				if (u.Kind == UserInputKind.Point) m_Doc.RaiseMouseDown(new MouseEventArgs(MouseButtons.Left, 1, u.Screen.X, u.Screen.Y, 0));
				return Ends(u) ? true : (bool?)null;
			});
		}

		// insPoint: a gPoint, or "USER" to ask for it with one click.
		public bool CmdInsert(string blockName, object insPoint, double xScale, double yScale, double rotation)
		{
			var blk = m_Doc.Blocks.FindName(blockName);
			if (blk == null) return false;
			gPoint p = insPoint as gPoint;
			if (p == null && !GetPoint(out p)) return false;
			m_Doc.ActiveLayOut.Entities.Add(new vdInsert { Block = blk, InsertionPoint = new gPoint(p), Xscale = xScale, Yscale = yScale, Rotation = rotation, Layer = m_Doc.ActiveLayer });
			m_Doc.Redraw();
			return true;
		}
	}
}
