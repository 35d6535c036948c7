// Stand-in for VectorDraw.Geometry (points, 2D affine matrices, boxes).
using System;
using System.Globalization;

namespace VectorDraw.Geometry
{
	public class gPoint
	{
		public double x, y, z;
		public gPoint() { }
		public gPoint(double x, double y) : this(x, y, 0d) { }
		public gPoint(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
		public gPoint(gPoint p) : this(p.x, p.y, p.z) { }
		public double Distance2D(gPoint p) { return Math.Sqrt((p.x - x) * (p.x - x) + (p.y - y) * (p.y - y)); }
		public double DistanceToSegment(gPoint a, gPoint b)
		{
			double dx = b.x - a.x, dy = b.y - a.y, l2 = dx * dx + dy * dy;
			double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((x - a.x) * dx + (y - a.y) * dy) / l2));
			return Distance2D(new gPoint(a.x + t * dx, a.y + t * dy));
		}
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R},{2:R}", x, y, z); }
		public static gPoint Parse(string s)
		{
			var p = s.Split(',');
			Func<int, double> d = i => i < p.Length ? double.Parse(p[i], CultureInfo.InvariantCulture) : 0d;
			return new gPoint(d(0), d(1), d(2));
		}
	}

	// 2D affine matrix: X = A*x + B*y + E, Y = C*x + D*y + F (the 3x3 matrix's first two rows).
	public class Matrix
	{
		public double A = 1, B, C, D = 1, E, F;
		public static Matrix Identity { get { return new Matrix(); } }
		public Matrix Copy() { return (Matrix)MemberwiseClone(); }
		public double Determinant { get { return A * D - B * C; } }
		// this := m applied after this; returns this.
		public Matrix Multiply(Matrix m)
		{
			double a = m.A * A + m.B * C, b = m.A * B + m.B * D, e = m.A * E + m.B * F + m.E;
			double c = m.C * A + m.D * C, d = m.C * B + m.D * D, f = m.C * E + m.D * F + m.F;
			A = a; B = b; C = c; D = d; E = e; F = f;
			return this;
		}
		public Matrix TranslateMatrix(double dx, double dy) { return Multiply(new Matrix { E = dx, F = dy }); }
		public Matrix ScaleMatrix(double sx, double sy) { return Multiply(new Matrix { A = sx, D = sy }); }
		public Matrix RotateMatrix(double angle)
		{
			double c = Math.Cos(angle), s = Math.Sin(angle);
			return Multiply(new Matrix { A = c, B = -s, C = s, D = c });
		}
		public gPoint Transform(gPoint p) { return new gPoint(A * p.x + B * p.y + E, C * p.x + D * p.y + F, p.z); }
		public Matrix GetInvertion()
		{
			double det = Determinant;
			if (det == 0) throw new InvalidOperationException("Matrix is not invertible");
			var m = new Matrix { A = D / det, B = -B / det, C = -C / det, D = A / det };
			m.E = -(m.A * E + m.B * F); m.F = -(m.C * E + m.D * F);
			return m;
		}
	}

	public class Box
	{
		public gPoint Min, Max;
		public bool IsEmpty { get { return Min == null; } }
		public double Width { get { return IsEmpty ? 0 : Max.x - Min.x; } }
		public double Height { get { return IsEmpty ? 0 : Max.y - Min.y; } }
		public void AddPoint(gPoint p)
		{
			if (IsEmpty) { Min = new gPoint(p); Max = new gPoint(p); return; }
			Min.x = Math.Min(Min.x, p.x); Min.y = Math.Min(Min.y, p.y);
			Max.x = Math.Max(Max.x, p.x); Max.y = Math.Max(Max.y, p.y);
		}
		public void AddBox(Box b) { if (!b.IsEmpty) { AddPoint(b.Min); AddPoint(b.Max); } }
		public gPoint[] Corners()
		{
			return IsEmpty ? new gPoint[0] : new[] { Min, new gPoint(Max.x, Min.y), Max, new gPoint(Min.x, Max.y) };
		}
	}
}
