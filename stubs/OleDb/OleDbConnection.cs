// Stand-in for the Jet OLE DB provider's connection (System.Data.OleDb), which Mono does not
// implement: it opens the SQLite database named by "Data Source=" through Mono.Data.Sqlite.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbConnection : IDisposable
	{
		private string dataSource;
		internal SqliteConnection Sqlite;

		public OleDbConnection(string connectionString)
		{
			dataSource = Regex.Match(connectionString, @"Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value;
		}

		public void Open()
		{
			// Jet opens an existing file only
			if (!File.Exists(dataSource)) throw new OleDbException("Could not find file '" + dataSource + "'.");
			Sqlite = new SqliteConnection("Data Source=" + dataSource);
			Sqlite.Open();
		}

		public void Close()
		{
			if (Sqlite != null) Sqlite.Close();
		}

		public void Dispose()
		{
			if (Sqlite != null) Sqlite.Dispose();
			Sqlite = null;
		}
	}

	public sealed class OleDbException : System.Data.Common.DbException
	{
		public OleDbException(string message) : base(message) { }
	}
}
