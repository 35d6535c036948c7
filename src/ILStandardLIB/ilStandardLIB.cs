/*
 * Gives the shared RsrcManager, which returns message text from the library's Messages table and
 * draws small icons with GDI+. Messages load on the first lookup and are then kept; icons are
 * drawn anew at each request from the key alone, the picture chosen by words the key contains.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using bririzoLib.bririzoServices;

namespace ILStandardLIB
{
	public static class ilStandardLIB
	{
		public static string CtrlAuxNamePrefix = "quasaNex_";
		/// <summary>
		/// One shared instance, so the message table is read once per process.
		/// </summary>
		public static RsrcManager RsrcMngr = new RsrcManager();
	}

	/// <summary>Message strings (Library Messages table) and icons drawn with GDI+.</summary>
	public class RsrcManager
	{
		Dictionary<string, string> m_Msgs;

		/// <summary>The text of the key; an unknown key gives the key itself.</summary>
		public string rsrcGetMessage(string key)
		{
			// Loaded on first use; if reading the table throws, the rows read so far are kept and
			// the table is not read again.
			if(m_Msgs == null) {
				var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				try { foreach(DataRow r in BririzoAppServices.Lib.Messages.Rows) d[r["MsgKey"].ToString()] = r["MsgText"].ToString(); }
				catch(Exception ex) { System.Diagnostics.Trace.WriteLine(ex.Message); }
				m_Msgs = d;
			}
			string s;
			// A null key gives null.
			return key != null && m_Msgs.TryGetValue(key, out s) ? s : key;
		}

		public string GetStrRsrc(string key)
		{
			return rsrcGetMessage(key);
		}

		/// <summary>Adds to the list one drawn icon per ';'-separated key, under that key.</summary>
		public void LoadImages(ImageList list, string keys)
		{
			// Keys already in the list are skipped; each icon takes the list's ImageSize.
			foreach(string key in keys.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				if(!list.Images.ContainsKey(key)) list.Images.Add(key, DrawIcon(key, list.ImageSize));
		}

		public Image GetImage(string key, Size size)
		{
			return DrawIcon(key, size);
		}

		static Bitmap DrawIcon(string key, Size size)
		{
			var bmp = new Bitmap(size.Width, size.Height);
			string k = key.ToLowerInvariant();
			using(Graphics g = Graphics.FromImage(bmp)) {
				g.SmoothingMode = SmoothingMode.AntiAlias;
				// Shapes are drawn on a 16 by 16 grid and scaled, so for a 32 by 32 size each grid
				// unit is 2 pixels.
				g.ScaleTransform(size.Width / 16f, size.Height / 16f);
				// Checks run in this order, so a key containing both "folder" and "sheet" gets the
				// folder.
				if(k.Contains("folder")) {
					g.FillPolygon(Brushes.Goldenrod, new[] { new Point(1, 3), new Point(6, 3), new Point(8, 5), new Point(15, 5), new Point(15, 14), new Point(1, 14) });
					g.FillRectangle(Brushes.Gold, 2, 7, 13, 7);
				}
				else if(k.Contains("drawing") || k.Contains("sheet")) {
					g.FillRectangle(Brushes.White, 2, 1, 12, 14);
					g.DrawRectangle(Pens.DimGray, 2, 1, 12, 14);
					Pen p = k.Contains("drawing") ? Pens.RoyalBlue : Pens.SeaGreen;
					g.DrawLine(p, 4, 5, 12, 5); g.DrawLine(p, 4, 8, 12, 8); g.DrawLine(p, 4, 11, 9, 11);
				}
				else if(k.Contains("strc") || k.Contains("element")) {
					g.FillRectangle(Brushes.LightGray, 1, 4, 14, 8);
					g.DrawRectangle(Pens.DimGray, 1, 4, 14, 8);
					for(int x = 2; x < 15; x += 3) g.DrawLine(Pens.Gray, x, 12, x + 3, 4);
				}
				else if(k.Contains("rebar")) {
					using(var p = new Pen(Color.Firebrick, 2f)) g.DrawLines(p, new[] { new Point(3, 2), new Point(3, 13), new Point(13, 13), new Point(13, 9) });
				}
				else {
					g.FillEllipse(Brushes.SteelBlue, 1, 1, 14, 14);
					// Example: "bbiOpenDocument" matches no word and shows "O", the character
					// after "bbi"; an empty key shows an empty circle.
					string t = k.StartsWith("bbi") && k.Length > 3 ? key.Substring(3, 1) : key.Substring(0, Math.Min(1, key.Length));
					using(var f = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Bold))
					using(var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
						g.DrawString(t.ToUpperInvariant(), f, Brushes.White, new RectangleF(0, 0, 16, 16), sf);
				}
			}
			return bmp;
		}
	}
}
