// Stand-in for the Spicy blinded record builder (not the original Spicy library). The hashing here
// is NOT the original's: each field value is hashed with HMAC-SHA256 under the configured key
// (UTF-8), the hash re-hashed until it has been applied Iterations times, and the result Base64.
// The real BRI server would not accept or match these hashes. No permutations are made.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using CareEvolution.Configuration;
using Spicy.Primitives;

namespace Spicy.RecordLinking
{
	public class BlindedRecordBuilder
	{
		private readonly HashConfiguration[] _hashConfigurations;

		public BlindedRecordBuilder( HashConfiguration[] hashConfigurations )
		{
			_hashConfigurations = hashConfigurations;
		}

		/// <summary>
		/// One identifier per field and hash configuration. The record id is not kept: the record
		/// has no member for it and no caller reads one.
		/// </summary>
		public BlindedRecord BuildBlindedRecord( Guid recordId, Field[] fields )
		{
			var identifiers = new List<BlindedIdentifier>();
			foreach ( HashConfiguration configuration in _hashConfigurations )
			{
				foreach ( Field field in fields )
				{
					identifiers.Add( new BlindedIdentifier
					{
						Type = field.Name,
						Hash = Hash( configuration, Convert.ToString( field.Value ) ),
						Permutations = new List<Permutation>()
					} );
				}
			}
			return new BlindedRecord { Identifiers = identifiers };
		}

		private static string Hash( HashConfiguration configuration, string value )
		{
			byte[] key = configuration.UseKey ? Encoding.UTF8.GetBytes( configuration.Key.Key ) : new byte[0];
			byte[] hash = Encoding.UTF8.GetBytes( value );
			using ( var hmac = new HMACSHA256( key ) )
			{
				for ( int i = 0; i < configuration.Iterations; i++ )
					hash = hmac.ComputeHash( hash );
			}
			return Convert.ToBase64String( hash );
		}
	}
}
