using System.Collections.Generic;

namespace DataStreamParser.Common
{
	/// <summary>
	/// Columns in order, each with an optional name.
	/// </summary>
	public abstract class NamedColumnCollection
	{
		private List<object> columns = new List<object>();
		private Dictionary<string, int> indexByName = new Dictionary<string, int>();

		/// <summary>
		/// Gets the count of the columns.
		/// </summary>
		public int Count
		{
			get { return columns.Count; }
		}

		/// <summary>
		/// Gets the names given to the columns.
		/// </summary>
		public string[] Names
		{
			get { return new List<string>(indexByName.Keys).ToArray(); }
		}

		protected object this[int columnIndex]
		{
			get { return columns[columnIndex]; }
			set { columns[columnIndex] = value; }
		}

		protected object this[string columnName]
		{
			get
			{
				int index = GetIndex(columnName);
				return index > -1 ? columns[index] : null;
			}
			set { columns[GetIndex(columnName)] = value; }
		}

		/// <summary>
		/// Gets the index of the column with the name, or -1 when no column has it.
		/// </summary>
		public int GetIndex(string columnName)
		{
			int index;
			return columnName != null && indexByName.TryGetValue(columnName, out index) ? index : -1;
		}

		protected void Add(object column)
		{
			columns.Add(column);
		}

		protected void Add(object column, string columnName)
		{
			indexByName[columnName] = columns.Count;
			columns.Add(column);
		}
	}
}
