// Stand-in for DevExpress Utils and Data (appearance, tool tips, field access to bound rows) over plain WinForms.
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
	public enum FormatType { None, Numeric }
	public enum HorzAlignment { Default, Near, Center, Far }
	public class AppearanceOptions { public bool UseFont; }
	public class AppearanceObject
	{
		public Font Font;
		public Color BackColor, BorderColor;
		public AppearanceOptions Options = new AppearanceOptions();
	}
	public class SerializableAppearanceObject : AppearanceObject { }
	public class KeyShortcut
	{
		public Keys Key;
		public KeyShortcut(Keys key) { Key = key; }
	}

	// One WinForms ToolTip shared by the controls given to it.
	public class ToolTipController : Component
	{
		readonly ToolTip tip = new ToolTip();
		public AppearanceObject Appearance = new AppearanceObject();
		public void SetToolTip(Control c, string text) { tip.SetToolTip(c, text); }
		protected override void Dispose(bool disposing) { if (disposing) tip.Dispose(); base.Dispose(disposing); }
	}
}

namespace DevExpress.Data.Extensions
{
	// Reads and writes a named field of a bound row: a DataRow(View) column or an object property.
	public static class DataHelper
	{
		static DataRow Row(object row) { return row is DataRowView ? ((DataRowView)row).Row : row as DataRow; }

		public static object GetValue(object row, string field)
		{
			DataRow dr = Row(row);
			if (dr != null) return dr.Table.Columns.Contains(field) && dr.RowState != DataRowState.Deleted && dr.RowState != DataRowState.Detached ? dr[field] : null;
			PropertyDescriptor pd = row == null || field == null ? null : TypeDescriptor.GetProperties(row)[field];
			return pd?.GetValue(row);
		}

		public static void SetValue(object row, string field, object value)
		{
			DataRow dr = Row(row);
			if (dr != null) { if (dr.Table.Columns.Contains(field)) dr[field] = Convert(value, dr.Table.Columns[field].DataType) ?? DBNull.Value; return; }
			PropertyDescriptor pd = TypeDescriptor.GetProperties(row)[field];
			if (pd != null && !pd.IsReadOnly) pd.SetValue(row, Convert(value, pd.PropertyType));
		}

		// A value as type t; null for DBNull, or for empty text into a non-string.
		public static object Convert(object value, Type t)
		{
			if (value == null || value is DBNull) return null;
			Type u = Nullable.GetUnderlyingType(t) ?? t;
			if (u.IsInstanceOfType(value)) return value;
			if (value is string && ((string)value).Trim() == "" && u != typeof(string)) return null;
			if (u == typeof(Color)) return Color.FromArgb(System.Convert.ToInt32(value));
			if (value is Color) value = ((Color)value).ToArgb();
			if (u.IsEnum) return Enum.ToObject(u, System.Convert.ToInt32(value));
			if (value is string) return TypeDescriptor.GetConverter(u).ConvertFromString((string)value);
			return System.Convert.ChangeType(value, u);
		}

		// The rows of a DataTable (its default view), DataView or IList.
		public static IList Rows(object source)
		{
			if (source is DataTable) return ((DataTable)source).DefaultView;
			return source as IList ?? new object[0];
		}

		// Keys are equal by Equals or by their text.
		public static bool SameKey(object a, object b)
		{
			if (a is DBNull) a = null;
			if (b is DBNull) b = null;
			if (a == null || b == null) return a == b;
			return a.Equals(b) || string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
		}
	}
}
