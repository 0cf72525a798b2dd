// Replacement for SqlTableLibrary.SqlNullable (not the original library): reads a column that may
// hold NULL.
using System;
using System.Data.SqlClient;

namespace SqlTableLibrary
{
	public static class SqlNullable
	{
		public static string GetNullableString( SqlDataReader reader, string column )
		{
			object value = reader[column];
			return value == DBNull.Value ? null : value.ToString();
		}

		public static DateTime? GetNullableDateTime( SqlDataReader reader, string column )
		{
			object value = reader[column];
			return value == DBNull.Value ? (DateTime?)null : Convert.ToDateTime( value );
		}
	}
}
