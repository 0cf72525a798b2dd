// Replacement for CompressionLibrary.SimpleCompression (not the original library): GZip over UTF-8
// text or raw bytes, and upper-case hex of a string's bytes.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CompressionLibrary
{
	public static class SimpleCompression
	{
		public static byte[] Zip( string text )
		{
			return ZipBytes( Encoding.UTF8.GetBytes( text ) );
		}

		public static byte[] ZipBytes( byte[] data )
		{
			using ( var output = new MemoryStream() )
			{
				using ( var gzip = new GZipStream( output, CompressionMode.Compress ) )
				{
					gzip.Write( data, 0, data.Length );
				}
				return output.ToArray();
			}
		}

		/// <summary>Upper-case hex of the string's bytes in the given encoding, without dashes.</summary>
		public static string ConvertStringToHex( string text, Encoding encoding )
		{
			return BitConverter.ToString( encoding.GetBytes( text ) ).Replace( "-", "" );
		}
	}
}
