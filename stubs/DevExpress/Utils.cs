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
	public enum HorzAlignment { Center }
	public class AppearanceOptions { public bool UseFont; }
	public class AppearanceObject { public Font Font; public Color BackColor, BorderColor; public AppearanceOptions Options = new AppearanceOptions(); }
	public class SerializableAppearanceObject : AppearanceObject { }
	public class KeyShortcut { public Keys Key; public KeyShortcut(Keys key) { Key = key; } }
	// A collection with AddRange; Added sees each new item.
	public class ItemCollection<T> : System.Collections.ObjectModel.Collection<T>
	{
		internal Action<T> Added;
		protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Added?.Invoke(item); }
		public void AddRange(T[] items) { foreach (T i in items) Add(i); }
	}
	public class ToolTipController : Component { public AppearanceObject Appearance = new AppearanceObject(); }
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
			if (dr != null) return dr.Table.Columns.Contains(field) && (dr.RowState & (DataRowState.Deleted | DataRowState.Detached)) == 0 ? dr[field] : null;
			return row == null || field == null ? null : TypeDescriptor.GetProperties(row)[field]?.GetValue(row);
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
			Type u = Nullable.GetUnderlyingType(t) ?? t;
			if (value == null || value is DBNull || u.IsInstanceOfType(value)) return value as DBNull == null ? value : null;
			if (value is string) return ((string)value).Trim() == "" ? null : TypeDescriptor.GetConverter(u).ConvertFromString((string)value);
			return System.Convert.ChangeType(value, u);
		}

		public static IList Rows(object source) { return source is DataTable ? ((DataTable)source).DefaultView : source as IList ?? new object[0]; }

		public static bool SameKey(object a, object b)
		{
			if (a == null || a is DBNull || b == null || b is DBNull) return (a ?? DBNull.Value) == (b ?? DBNull.Value);
			return a.Equals(b) || string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
		}
	}
}
