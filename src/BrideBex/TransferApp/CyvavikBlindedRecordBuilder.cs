/*
 * Turns an array of input fields into a blinded record of hashed identifiers. The constructor
 * builds two collaborators from the supplied key: a keyed hash builder, and an output-field
 * generator configured with garbage-value patterns for each identifier type. Build passes the
 * fields through the generator first and hashes the result. It then copies the library's record
 * into the application's own record, identifier and permutation types.
 */
using CareEvolution.Configuration;
using CareEvolution.Encryption;
using BrideBex.Helpers;
using BrideBex.TransferApp.Models;
using Spicy.Standardization;
using Spicy.Standardization.Configuration;
using Spicy.RecordLinking;
using System.Linq;
using SharedTransferObjects;
using System;

namespace BrideBex.TransferApp
{

	/// <summary>
	/// Wraps BlindedRecordBuilder functionality 
	/// </summary>
	public class CyvavikBlindedRecordBuilder 
	{
		/// <summary>
		/// Configured with a single keyed hash setting that embeds the constructor's key, so every
		/// record built by one instance is hashed with the same key.
		/// </summary>
		private readonly BlindedRecordBuilder _blindedRecordBuilder;
		private readonly OutputFieldGenerator _outputFieldGenerator;

		public CyvavikBlindedRecordBuilder( string key ) 
		{
			GarbageValueConfiguration config;
			_blindedRecordBuilder = new BlindedRecordBuilder( new[]
			{
				new HashConfiguration
				{
					Iterations = 538,
					Type = HashType.AesSha256,
					UseKey = true,
					Key = new PrivateKeyConfiguration
					{
						Key = key,
						Thumbprint = "7+0QPg/6k4kjFN3LgriCOWFsMP0="
					}
				}
			} );
			// Each entry pairs an identifier type with regular expressions in GarbageValues and,
			// for some types, ValidValues. Most patterns are anchored at both ends. The SSN
			// pattern "0000$" is anchored only at the end, so it matches any value ending in four
			// zeros.
			config = new GarbageValueConfiguration();
			config.IdentifierGarbageCollections = new[]
			{
				new IdentifierGarbageConfiguration
				{
					IdentifierType = "Street",
					GarbageValues = new string[] { "^homeless$", "^undomiciled$" },
					ValidValues = new string[0]
				},
				new IdentifierGarbageConfiguration
				{
					IdentifierType = "DOB",
					GarbageValues = new string[] { "^1900-01-01$", "^1901-01-01$" },
					ValidValues = new string[0]
				},
				new IdentifierGarbageConfiguration
				{
					IdentifierType = "PhoneNumber",
					GarbageValues = new string[] { "^1+$", "^2+$", "^3+$", "^4+$", "^5+$", "^6+$", "^7+$", "^8+$", "^9+$", "^0+$" },
					ValidValues = new string[0]
				},
				new IdentifierGarbageConfiguration
				{
					IdentifierType = "FirstName",
					GarbageValues = new string[]
					{
						"^unborn$",
						"^baby$",
						"^boy$",
						"^girl$",
						"^newborn$",
						"^miscarriage$",
						@"^baby\s*b$",
						@"^baby\s*g$",
						@"^(.*\s)?baby boy(\s.*)?$",
						@"^(.*\s)?babyboy(\s.*)?$",
						@"^(.*\s)?baby male(\s.*)?$",
						@"^(.*\s)?babymale(\s.*)?$",
						@"^(.*\s)?baby girl(\s.*)?$",
						@"^(.*\s)?babygirl(\s.*)?$",
						@"^(.*\s)?baby female(\s.*)?$",
						@"^(.*\s)?babyfemale(\s.*)?$"
					}
				},
				new IdentifierGarbageConfiguration
				{
					IdentifierType = "SSN",
					GarbageValues = new string[]
					{
						"^999.*$",
						"^000.*$",
						"0000$",
						@"^\s*0*\s*$",
						"^111111111$",
						"^222222222$",
						"^333333333$",
						"^444444444$",
						"^555555555$",
						"^666666666$",
						"^777777777$",
						"^888888888$",
						"^null$"
					},
					ValidValues = new string[]
					{
						@"^\d\d\d\d\d\d\d\d\d$"
					}
				}
			};
			_outputFieldGenerator = new OutputFieldGenerator( config );
		}




		/// <summary>
		/// Fields go through the generator before hashing, so garbage handling applies to what gets
		/// hashed. Guid.Empty is passed as the record identifier.
		/// </summary>
		public CyvavikBlindedRecord Build( Spicy.Primitives.Field[] inputFields )
		{

			var outputFields = _outputFieldGenerator.GenerateOutputFields( inputFields );

			var record = _blindedRecordBuilder.BuildBlindedRecord( Guid.Empty,
			outputFields.ToArray() );

			return ConvertCareEvRecord( record );
		}

		/// <summary>
		/// Copies each identifier's Type and Hash, and each of its permutations' Hash and
		/// Similarity, into new application objects in the library's order. Nothing else from the
		/// input record is carried over.
		/// </summary>
		private CyvavikBlindedRecord ConvertCareEvRecord( Spicy.Primitives.BlindedRecord input )
		{
			CyvavikBlindedRecord blindedRecord = new CyvavikBlindedRecord();

			foreach ( Spicy.Primitives.BlindedIdentifier item in input.Identifiers )
			{
				CyvavikBlindedIdentifier newIdentifier = new CyvavikBlindedIdentifier() { Type = item.Type, Hash = item.Hash };
				foreach ( Spicy.Primitives.Permutation permutation in item.Permutations )
				{
					newIdentifier.Permutations.Add( new CyvavikPermutation()
					{
						Hash = permutation.Hash,
						Similarity = permutation.Similarity
					} );
				}
				blindedRecord.Identifiers.Add( newIdentifier );
			}

			return blindedRecord;
		}

	}
}
