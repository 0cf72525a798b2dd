// Replacement for SqlTableLibrary.SqlLink (not the original library): merges a DataTable's rows into
// the SQL Server table named by its TableName, updating rows whose primary key exists and inserting
// the rest. The primary key is read from the server. A TableName "schema.table" names a table of that schema.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace SqlTableLibrary
{
	public class SqlLink
	{
		private readonly SqlConnection _connection;
		private readonly SqlTransaction _transaction;

		/// <param name="transaction">Enlists the commands when given; callers pass null or omit it.</param>
		public SqlLink( SqlConnection connection, SqlTransaction transaction = null )
		{
			_connection = connection;
			_transaction = transaction;
		}

		/// <param name="option">Every caller passes false; nothing here depends on it.</param>
		public void MergeTable( DataTable table, bool option )
		{
			if ( _connection.State == ConnectionState.Closed )
				_connection.Open();

			var keys = new List<string>();
			using ( var command = new SqlCommand( "SELECT c.name FROM sys.indexes i " +
				"JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id " +
				"JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id " +
				"WHERE i.is_primary_key = 1 AND i.object_id = OBJECT_ID(@table) ORDER BY ic.key_ordinal",
				_connection, _transaction ) )
			{
				command.Parameters.AddWithValue( "@table", QuoteTableName( table.TableName ) );
				using ( var reader = command.ExecuteReader() )
				{
					while ( reader.Read() )
						keys.Add( reader.GetString( 0 ) );
				}
			}
			if ( keys.Count == 0 )
				throw new InvalidOperationException( "Table " + table.TableName + " has no primary key to merge on." );

			// Parameter @pN holds column N of the DataTable.
			var columns = table.Columns.Cast<DataColumn>().ToList();
			Func<string, string> param = name => "@p" + table.Columns.IndexOf( name );
			string target = QuoteTableName( table.TableName );
			string where = string.Join( " AND ", keys.Select( k => Quote( k ) + " = " + param( k ) ) );
			string set = string.Join( ", ", columns.Where( c => !keys.Contains( c.ColumnName, StringComparer.OrdinalIgnoreCase ) )
				.Select( c => Quote( c.ColumnName ) + " = " + param( c.ColumnName ) ) );
			string sql = "IF EXISTS (SELECT 1 FROM " + target + " WHERE " + where + ") " +
				( set.Length > 0 ? "UPDATE " + target + " SET " + set + " WHERE " + where : "SELECT 0" ) +
				" ELSE INSERT INTO " + target + " (" + string.Join( ", ", columns.Select( c => Quote( c.ColumnName ) ) ) +
				") VALUES (" + string.Join( ", ", columns.Select( c => param( c.ColumnName ) ) ) + ")";

			foreach ( DataRow row in table.Rows )
			{
				using ( var command = new SqlCommand( sql, _connection, _transaction ) )
				{
					foreach ( DataColumn column in columns )
						command.Parameters.AddWithValue( param( column.ColumnName ), row[column] );
					command.ExecuteNonQuery();
				}
			}
		}

		private static string QuoteTableName( string name )
		{
			return string.Join( ".", name.Split( '.' ).Select( Quote ) );
		}

		private static string Quote( string name )
		{
			return "[" + name.Replace( "]", "]]" ) + "]";
		}
	}
}
