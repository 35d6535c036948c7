/*
 * Defines a drawing figure that draws a grid of text cells with optional block thumbnails, and
 * that measures, transforms, saves and loads itself as XML. It also holds an exporter that writes
 * the cells to an xlsx file. Every size comes from TextHeight: a row is twice as tall, and the
 * image column is four rows wide once any row names a block. ColWidths decides how many columns
 * are drawn, so FitColumns belongs after Cells is filled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using bririzoLib;
using DevExpress.XtraEditors;
using ILStandardLIB;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;

namespace bririzoMsrmntsBase
{
	/// <summary>A table figure: rows of cell texts under a top-left corner; a row may show a block's picture in an extra last column.</summary>
	public class vdAlcTable : vdFigure
	{
		public gPoint InsertionPoint { get; set; } = new gPoint();
		public double TextHeight { get; set; } = 1d;
		public List<string[]> Cells { get; private set; } = new List<string[]>();
		/// <summary>Per row the name of the block drawn in the image column ("" none).</summary>
		public List<string> Images { get; private set; } = new List<string>();
		public double[] ColWidths { get; set; } = new double[0];
		double RowHeight { get { return TextHeight * 2; } }
		/// <summary>
		/// For example, with TextHeight 1 a row is 2 high and the image column 8 wide; with no
		/// image names the column takes no width.
		/// </summary>
		double ImageWidth { get { return Images.Any(i => i != "") ? RowHeight * 4 : 0; } }
		double Width { get { return ColWidths.Sum() + ImageWidth; } }

		/// <summary>Column widths from the longest text of each column.</summary>
		public void FitColumns() {
			int n = Cells.Count == 0 ? 0 : Cells.Max(r => r.Length);
			// Each width is TextHeight times (1 + 0.7 × the longest text length in that column).
			// With TextHeight 1 and "Bar 12" (6 characters) as the longest, the width is 5.2. Null
			// cells and rows too short for the column count as length 0.
			ColWidths = Enumerable.Range(0, n).Select(c => TextHeight * (1 + 0.7 * Cells.Max(r => c < r.Length ? (r[c] ?? "").Length : 0))).ToArray();
		}

		public override void Draw(vdRender r) {
			double x0 = InsertionPoint.x, y0 = InsertionPoint.y, w = Width, h = RowHeight;
			// There are Cells.Count + 1 horizontal lines, going down from the insertion point,
			// because rows grow toward smaller y.
			for(int i = 0; i <= Cells.Count; i++) r.DrawLines(new[] { new gPoint(x0, y0 - i * h), new gPoint(x0 + w, y0 - i * h) });
			double x = x0;
			// There are ColWidths.Length + 1 vertical lines, the last one between the text columns
			// and the image column.
			for(int c = 0; c <= ColWidths.Length; c++) {
				r.DrawLines(new[] { new gPoint(x, y0), new gPoint(x, y0 - Cells.Count * h) });
				if(c < ColWidths.Length) x += ColWidths[c];
			}
			if(ImageWidth > 0) r.DrawLines(new[] { new gPoint(x0 + w, y0), new gPoint(x0 + w, y0 - Cells.Count * h) });
			for(int i = 0; i < Cells.Count; i++) {
				x = x0;
				for(int c = 0; c < ColWidths.Length; c++) {
					// Cells beyond ColWidths are not drawn. The text starts 0.4 text heights in
					// from the left and 0.5 above the row's lower line.
					if(c < Cells[i].Length) r.DrawText(Cells[i][c], new gPoint(x + TextHeight * 0.4, y0 - (i + 1) * h + TextHeight * 0.5), TextHeight);
					x += ColWidths[c];
				}
				// The block is found by name in the figure's own document; a row with no name, or
				// a name not found, gets no picture.
				vdBlock blk = i < Images.Count && Images[i] != "" && Document != null ? Document.Blocks.FindName(Images[i]) : null;
				if(blk != null) DrawImage(r, blk, new gPoint(x + h * 0.1, y0 - (i + 1) * h + h * 0.1), ImageWidth - h * 0.2, h * 0.8);
			}
		}

		static void DrawImage(vdRender r, vdBlock blk, gPoint corner, double w, double h) {
			Box b = blk.GetBoundingBox();
			if(b.IsEmpty) return;
			// One scale fits the block inside the cell without distortion, and the 1e-9 floor
			// guards flat blocks. A 10 × 2 block in a 7.6 × 1.6 cell (TextHeight 1) gets min(0.76,
			// 0.8) = 0.76.
			double s = Math.Min(w / Math.Max(b.Width, 1e-9), h / Math.Max(b.Height, 1e-9));
			var old = r.Matrix;
			// The block's lower-left corner is moved to the origin, scaled, moved to the cell
			// corner and then combined with the renderer's current matrix. The old matrix is put
			// back afterwards so later figures draw unchanged.
			r.Matrix = new Matrix().TranslateMatrix(-b.Min.x, -b.Min.y).ScaleMatrix(s, s).TranslateMatrix(corner.x, corner.y).Multiply(old);
			foreach(vdFigure f in blk.Entities) if(!f.Deleted) f.Draw(r);
			r.Matrix = old;
		}

		public override Box GetBoundingBox() {
			var b = new Box();
			b.AddPoint(InsertionPoint);
			// The box spans from the insertion point to the right by Width and downward by all the
			// rows.
			b.AddPoint(new gPoint(InsertionPoint.x + Width, InsertionPoint.y - Cells.Count * RowHeight));
			return b;
		}

		public override void Transformby(Matrix m) {
			InsertionPoint = m.Transform(InsertionPoint);
			// The square root of the determinant's magnitude serves as the single scale for text
			// and columns; a pure rotation has determinant 1 and keeps the sizes.
			double s = Math.Sqrt(Math.Abs(m.Determinant));
			TextHeight *= s;
			ColWidths = ColWidths.Select(c => c * s).ToArray();
		}

		/// <summary>
		/// Round-trip format and invariant culture let ReadData parse back the same double on any
		/// locale.
		/// </summary>
		static string S(double d) { return d.ToString("R", CultureInfo.InvariantCulture); }

		public override void WriteData(XmlWriter w) {
			base.WriteData(w);
			w.WriteAttributeString("p", InsertionPoint.ToString());
			w.WriteAttributeString("th", S(TextHeight));
			// ReadData splits on ';' and drops empty entries, so an empty width list survives the
			// round trip.
			w.WriteAttributeString("cw", string.Join(";", ColWidths.Select(S)));
			for(int i = 0; i < Cells.Count; i++) {
				w.WriteStartElement("R");
				// A row without an entry in Images is written with an empty img, which reads back
				// as no picture.
				w.WriteAttributeString("img", i < Images.Count ? Images[i] : "");
				foreach(string c in Cells[i]) w.WriteElementString("C", c ?? "");
				w.WriteEndElement();
			}
		}

		public override void ReadData(XmlElement e) {
			base.ReadData(e);
			InsertionPoint = gPoint.Parse(e.GetAttribute("p"));
			TextHeight = Dbl(e, "th", 1);
			ColWidths = e.GetAttribute("cw").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
			Cells.Clear(); Images.Clear();
			foreach(XmlElement r in e.SelectNodes("R")) {
				// GetAttribute returns "" for a missing attribute, so rows without img load as
				// having no picture.
				Images.Add(r.GetAttribute("img"));
				Cells.Add(r.SelectNodes("C").Cast<XmlElement>().Select(c => c.InnerText).ToArray());
			}
		}
	}

	public class MsrmntsTables
	{
		/// <summary>Asks for a file (proposed: the project's name with the prefix), writes the table's cells to it and offers to open it.</summary>
		public void ExportToXls(HostServices.IProjectDomainExt proj, vdAlcTable tbl, string fileNamePrefix, object prms) {
			// The proposed name is the project file's path without its extension, then "_", the
			// prefix and ".xlsx". An empty answer from the dialog ends the export without writing
			// anything.
			string file = ilLIB.GetFileToSave(MsgsConsts.XLSFileFilter, Path.ChangeExtension(proj.FileName, null) + "_" + fileNamePrefix + ".xlsx");
			if(file == "") return;
			// When an existing file is open elsewhere, a message is shown and nothing is written.
			if(File.Exists(file) && ilLIB.IsFileOpen(file)) { ilLIB.MsgBoxRsrc("FileIsOpen"); return; }
			ilLIB.SaveXlsx(file, tbl.Cells);
			if(XtraMessageBox.Show(ilStandardLIB.RsrcMngr.GetStrRsrc("AskOpenXLS"), ilStandardLIB.RsrcMngr.GetStrRsrc("OpenXLS"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				ilLIB.OpenFile(file);
		}
	}
}
