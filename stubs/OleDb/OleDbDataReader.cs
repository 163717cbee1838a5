// Stand-in for the Jet OLE DB provider's data reader (System.Data.OleDb), which Mono does not
// implement: it reads the rows of a Mono.Data.Sqlite reader. Bound to a Repeater, it hands on
// the rows from the current one on.
using System;
using System.Collections;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbDataReader : IEnumerable
	{
		private SqliteDataReader reader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public object this[string name]
		{
			get { return reader[name]; }
		}

		public bool Read()
		{
			return reader.Read();
		}

		public int GetInt32(int i)
		{
			return Convert.ToInt32(reader.GetValue(i));
		}

		public string GetString(int i)
		{
			return reader.GetString(i);
		}

		public void Close()
		{
			reader.Close();
		}

		public IEnumerator GetEnumerator()
		{
			return reader.GetEnumerator();
		}
	}
}
