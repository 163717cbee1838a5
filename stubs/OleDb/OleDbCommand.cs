// Stand-in for the Jet OLE DB provider's command (System.Data.OleDb), which Mono does not
// implement: it runs Jet's SQL on SQLite through Mono.Data.Sqlite, "select top N ..." as
// "select ... limit N" and the ? placeholders bound to the parameters in order.
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbCommand : IDisposable
	{
		private OleDbParameterCollection parameters = new OleDbParameterCollection();
		public OleDbConnection Connection;
		public string CommandText;

		public OleDbParameterCollection Parameters
		{
			get { return parameters; }
		}

		private SqliteCommand ToSqlite()
		{
			SqliteCommand cmd = Connection.Sqlite.CreateCommand();
			cmd.CommandText = Regex.Replace(CommandText, @"^\s*select\s+top\s+(\d+)\s+(.*)$", "select $2 limit $1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			foreach (OleDbParameter p in parameters)
			{
				SqliteParameter sp = new SqliteParameter();
				sp.Value = p.Value;
				cmd.Parameters.Add(sp);
			}
			return cmd;
		}

		public int ExecuteNonQuery()
		{
			using (SqliteCommand cmd = ToSqlite()) return cmd.ExecuteNonQuery();
		}

		public object ExecuteScalar()
		{
			using (SqliteCommand cmd = ToSqlite()) return cmd.ExecuteScalar();
		}

		public OleDbDataReader ExecuteReader()
		{
			return new OleDbDataReader(ToSqlite().ExecuteReader());
		}

		public void Dispose() { }
	}

	public sealed class OleDbParameter
	{
		public object Value;

		public OleDbParameter(string name, object value)
		{
			Value = value;
		}
	}

	public sealed class OleDbParameterCollection : CollectionBase
	{
		public void Add(OleDbParameter parameter)
		{
			List.Add(parameter);
		}
	}
}
