// Stand-in for the Spicy output field generator (not the original Spicy library; its own rules,
// written from the callers): standardises each input field, then drops a value that matches one of
// its field's garbage patterns or fails a non-empty list of valid patterns.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Spicy.Primitives;
using Spicy.Standardization.Configuration;

namespace Spicy.Standardization
{
	public class OutputFieldGenerator
	{
		private readonly GarbageValueConfiguration _configuration;

		public OutputFieldGenerator( GarbageValueConfiguration configuration )
		{
			_configuration = configuration;
		}

		public IEnumerable<Field> GenerateOutputFields( Field[] inputFields )
		{
			foreach ( Field field in inputFields )
			{
				string value = Standardize( field.Name, field.Value );
				if ( value.Length == 0 || IsGarbage( field.Name, value ) )
					continue;
				yield return new Field { Name = field.Name, Value = value };
			}
		}

		/// <summary>
		/// Dates become yyyy-MM-dd; SSN, phone and postal codes keep their digits only; any other
		/// text is trimmed, lower-cased and has its inner whitespace collapsed to one space.
		/// </summary>
		private static string Standardize( string name, object value )
		{
			if ( value is DateTime )
				return ( (DateTime)value ).ToString( "yyyy-MM-dd", CultureInfo.InvariantCulture );

			string text = Convert.ToString( value, CultureInfo.InvariantCulture ) ?? "";
			switch ( name )
			{
				case "SSN":
				case "PhoneNumber":
				case "ZipCode":
				case "PostalCode":
					return new string( text.Where( char.IsDigit ).ToArray() );
				default:
					return Regex.Replace( text.Trim(), @"\s+", " " ).ToLowerInvariant();
			}
		}

		private bool IsGarbage( string name, string value )
		{
			if ( _configuration?.IdentifierGarbageCollections == null )
				return false;
			foreach ( var rule in _configuration.IdentifierGarbageCollections.Where( r => r.IdentifierType == name ) )
			{
				if ( rule.GarbageValues != null && rule.GarbageValues.Any( p => Regex.IsMatch( value, p ) ) )
					return true;
				if ( rule.ValidValues != null && rule.ValidValues.Length > 0 && !rule.ValidValues.Any( p => Regex.IsMatch( value, p ) ) )
					return true;
			}
			return false;
		}
	}
}
