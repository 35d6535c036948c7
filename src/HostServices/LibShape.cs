using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using bririzoLib.bririzoServices;
using bririzoMsrmntsRebars;
using ILVSLib;

namespace HostServices
{
	public interface ILibShape
	{
		Guid ShpId { get; }
		/// <summary>The shape's side definition ("angleDeg:lengthM;..."), from which REShapeUtils builds its block.</summary>
		string LibShpDoc { get; }
		/// <summary>The current values as "A=1.2;B=0.3" in metres.</summary>
		string ParamsInMetres { get; }
		void AdjustParamsValues(string unit);
		List<ilNameValue> GetParams();
		void StoreParamValues(List<ilNameValue> vals);
		Image GetImage();
	}

	/// <summary>A shape of the library (ShpResource): one parameter per side, default lengths from the library.</summary>
	public class LibShape : ILibShape
	{
		public static string LibShpInstanceLeading = "LIBSHP_";
		double[] m_Angles, m_Values;
		double m_PerMetre = 1d;

		public LibShape(Guid shpId) {
			ShpId = shpId;
			DataRow r = BririzoAppServices.Lib.ShpResource.Rows.Cast<DataRow>().FirstOrDefault(x => x["ShpId"].ToString() == shpId.ToString());
			LibShpDoc = r == null ? "" : r["ShpSides"].ToString();
			ParseSides(LibShpDoc, out m_Angles, out m_Values);
		}

		public Guid ShpId { get; private set; }
		public string LibShpDoc { get; private set; }
		public string ParamsInMetres { get { return REShapeUtils.ParamsStr(m_Values.Select(v => v / m_PerMetre).ToArray()); } }

		public static void ParseSides(string sides, out double[] angles, out double[] lengths) {
			var parts = (sides ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(':')).ToList();
			Func<string, double> d = s => double.Parse(s, CultureInfo.InvariantCulture);
			angles = parts.Select(p => d(p[0])).ToArray();
			lengths = parts.Select(p => p.Length > 1 ? d(p[1]) : 0d).ToArray();
		}

		/// <summary>Sets the values (in metres) and the unit they are shown in (perMetre units per metre).</summary>
		public void SetValues(double[] metres, double perMetre) {
			for(int i = 0; i < m_Values.Length; i++) m_Values[i] = i < metres.Length ? metres[i] * perMetre : m_Values[i] / m_PerMetre * perMetre;
			m_PerMetre = perMetre;
		}

		/// <summary>Converts the values from metres to the drawing unit.</summary>
		public void AdjustParamsValues(string unit) {
			double f = UnitsLIB.UnitToUnitCoef(BririzoAppServices.Lib.UnitAliases, "m", unit);
			SetValues(m_Values.Select(v => v / m_PerMetre).ToArray(), f);
		}

		public List<ilNameValue> GetParams() { return REShapeUtils.ToValues(m_Values, 1d); }

		public void StoreParamValues(List<ilNameValue> vals) {
			for(int i = 0; i < m_Values.Length && i < vals.Count; i++) m_Values[i] = Convert.ToDouble(vals[i].Value, CultureInfo.InvariantCulture);
		}

		public Image GetImage() {
			var labels = m_Values.Select((v, i) => REShapeUtils.Letter(i) + "=" + Math.Round(v, 2).ToString(CultureInfo.InvariantCulture)).ToArray();
			return REShapeUtils.ShapeImage(REShapeUtils.SidePoints(m_Angles, m_Values), labels);
		}
	}
}
