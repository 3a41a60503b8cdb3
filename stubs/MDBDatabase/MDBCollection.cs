// Stand-in for the collections and dictionary items of MDBDatabase (see MDBApplication.cs).
using System;
using System.Collections.Generic;
using System.Data;

namespace MDBDatabase
{
	public enum EColumnDataType { DT_STRING, DT_INTEGER, DT_DOUBLE, DT_MEMO }

	public class MDBItem
	{
		public int ID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
	}

	/// <summary>Items by position, or by name (case-insensitive; null when absent).</summary>
	public class MDBCollection<T> : List<T> where T : MDBItem
	{
		public T this[string name]
		{
			get { return Find(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}

		public T GetItemById(int id)
		{
			return Find(item => item.ID == id);
		}
	}

	public class MDBColumns : MDBCollection<MDBColumn>
	{
		/// <summary>The columns named in a comma-separated list, in its order; names not found are left out.</summary>
		internal MDBColumns Named(object names)
		{
			MDBColumns columns = new MDBColumns();
			foreach (string name in Convert.ToString(names).Split(','))
				if (this[name] != null)
					columns.Add(this[name]);
			return columns;
		}
	}

	public class MDBLookup
	{
		public string Query { get; set; }
		public bool IsParametric { get; set; }
		public string TemplateQuery { get; set; }
	}

	public class MDBColumn : MDBItem
	{
		internal MDBColumn(DataRow row)
		{
			Name = (string)row["NAME"];
			Description = row["DESCRIPTION"] as string;
			Label = row["LABEL"] as string;
			DataType = (EColumnDataType)Enum.Parse(typeof(EColumnDataType), (string)row["DATA_TYPE"]);
			Length = Convert.ToInt32(row["LENGTH"]);
			GroupName = row["GROUP_NAME"] as string;
			IsKey = Convert.ToInt32(row["IS_KEY"]) != 0;
			if (row["LOOKUP"] != DBNull.Value)
				Lookup = new MDBLookup { Query = row["QUERY"] as string, IsParametric = Convert.ToInt32(row["IS_PARAMETRIC"]) != 0, TemplateQuery = row["TEMPLATE_QUERY"] as string };
		}

		public string Label { get; private set; }
		public EColumnDataType DataType { get; private set; }
		public int Length { get; private set; }
		public string GroupName { get; private set; }
		/// <summary>Null when the column has no lookup.</summary>
		public MDBLookup Lookup { get; private set; }
		internal bool IsKey { get; private set; }
	}

	public class MDBClass : MDBItem
	{
		internal MDBClass(DataRow row, MDBTable table)
		{
			Name = (string)row["CODE"];
			Description = row["DESCRIPTION"] as string;
			Table = table;
			KeyColumns = new MDBColumns();
			KeyColumns.AddRange(table.Columns.FindAll(column => column.IsKey));
			Links = new MDBCollection<MDBLink>();
		}

		public string Code { get { return Name; } }
		public MDBTable Table { get; private set; }
		public MDBColumns Columns { get { return Table.Columns; } }
		public MDBColumns KeyColumns { get; private set; }
		public MDBCollection<MDBLink> Links { get; private set; }
	}

	public class MDBLink : MDBItem
	{
		internal MDBLink(DataRow row, MDBClass fromClass, MDBClass toClass)
		{
			Name = (string)row["NAME"];
			ToClass = toClass;
			FromColumns = fromClass.Columns.Named(row["FROM_COLUMNS"]);
			ToColumns = toClass.Columns.Named(row["TO_COLUMNS"]);
		}

		public MDBColumns FromColumns { get; private set; }
		public MDBColumns ToColumns { get; private set; }
		public MDBClass ToClass { get; private set; }
		public MDBTable ToTable { get { return ToClass.Table; } }
	}

	public class MDBDocumentCategory : MDBItem { }

	public class MDBDocumentType : MDBItem { }

	public class MDBDocumentCatalog
	{
		internal MDBDocumentCatalog(MDBApplication app)
		{
			Categories = Load<MDBDocumentCategory>(app, "$$DOCCAT_CATEGORIES");
			Types = Load<MDBDocumentType>(app, "$$DOCCAT_TYPES");
		}

		public MDBCollection<MDBDocumentCategory> Categories { get; private set; }
		public MDBCollection<MDBDocumentType> Types { get; private set; }

		static MDBCollection<T> Load<T>(MDBApplication app, string table) where T : MDBItem, new()
		{
			MDBCollection<T> items = new MDBCollection<T>();
			foreach (DataRow row in app.Select("SELECT ID, NAME FROM [" + table + "] ORDER BY ID").Rows)
				items.Add(new T { ID = Convert.ToInt32(row["ID"]), Name = (string)row["NAME"] });
			return items;
		}
	}
}
