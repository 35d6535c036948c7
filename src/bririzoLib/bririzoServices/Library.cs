/*
 * Loads the read-only library from Data/Library.xml in the program folder the first time
 * BririzoAppServices.Lib is read. The library exposes its tables by name from one DataSet.
 */
using System;
using System.Data;
using System.IO;

namespace bririzoLib.bririzoServices
{
	public static class BririzoAppServices
	{
		static Library m_Lib;
		/// <summary>The library, read from Data/Library.xml next to the program on first use.</summary>
		public static Library Lib
		{
			// Not loaded until first use; setting null makes the next read load the file again.
			get { return m_Lib ?? (m_Lib = new Library(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Library.xml"))); }
			set { m_Lib = value; }
		}
	}

	/// <summary>The read-only library: rebar types and sizes, structural elements, shapes, tables, units, messages.</summary>
	public class Library
	{
		public DataSet Data { get; private set; }

		public Library(string file)
		{
			Data = new DataSet("Library");
			// ReadSchema takes the tables and column types from the schema inside the file itself,
			// so the tables below exist only if the file defines them.
			Data.ReadXml(file, XmlReadMode.ReadSchema);
		}

		/// <summary>
		/// A table the file lacks gives null from the collection's name lookup.
		/// </summary>
		public DataTable RebarTypes { get { return Data.Tables["RebarTypes"]; } }
		public DataTable RebarSizes { get { return Data.Tables["RebarSizes"]; } }
		public DataTable StrctrlElmnts { get { return Data.Tables["StrctrlElmnts"]; } }
		public DataTable RebarTablesSpecs { get { return Data.Tables["RebarTablesSpecs"]; } }
		public DataTable UnitAliases { get { return Data.Tables["UnitAliases"]; } }
		public DataTable ShpResource { get { return Data.Tables["ShpResource"]; } }
		public DataTable ShapesInStrctrlElmnts { get { return Data.Tables["ShapesInStrctrlElmnts"]; } }
		public DataTable MarkingFigures { get { return Data.Tables["MarkingFigures"]; } }
		public DataTable Messages { get { return Data.Tables["Messages"]; } }
	}
}
