/*
 * Holds a shared string table: the constructor sizes Strings from the header count, Append
 * collects the following Continue records in order, and ReadStrings, which must run after all
 * Appends, decodes every string across the record and its Continues. Reading moves to the next
 * Continue whenever the current one ends, and running out of them throws from the ArrayList
 * indexer.
 */
using System;
using System.Collections;
using System.Text;

namespace DataStreamParser.Xls.Biff.Records
{
	/// <summary>
	/// Summary description for SST.
	/// </summary>
	internal class SST : Record
	{
		/// <summary>
		/// 
		/// </summary>
		[Flags]
		private enum Option : byte
		{
			None		= 0x00,
			HighByte	= 0x01,
			ExtendedFormat	= 0x04,
			RichText	= 0x08
		}
		private static readonly Encoding ANSIHandler = Encoding.GetEncoding(28591);
		private int count;
		/// <summary>
		/// 
		/// </summary>
		public string[] Strings;
		// SST can have continue records
		private ArrayList continues = new ArrayList();

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		public SST( byte[] data, int offset, int size ) : base( data, offset, size )
		{
			count = BitConverter.ToInt32( data, offset + 4 );
			// every string entry takes at least 3 bytes (length and option flags)
			int maxCount = Math.Max( 0, ( data.Length - offset - 8 ) / 3 );
			// The count is clamped to 0..maxCount, so an oversized header cannot over-allocate:
			// with 200 bytes after offset+8, maxCount is 66.
			if( count < 0 )
			{
				count = 0;
			}
			else if( count > maxCount )
			{
				count = maxCount;
			}
			Strings = new string[count];
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="cont"></param>
		public void Append( Continue cont )
		{
			continues.Add( cont );
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="globals"></param>
		public void ReadStrings( WorkbookGlobals globals )
		{
			// The first eight bytes after Offset are header, and limit marks the end of this
			// record's data at Offset + Size.
			int pos			= Offset + 8;
			int limit		= pos + Size - 8;
			int contpos		= -1;
			string strbuff	= null;
			int index	= 0;

			for( int i = 0; i < count; i++ )
			{
				if( pos == limit )
				{
					Continue cont = continues[++contpos] as Continue;
					limit	= cont.Offset + cont.Size;
					pos		= cont.Offset;
				}
                
				int cch = BitConverter.ToInt16( data, pos );
				Option grbit = (Option) data[pos + 2];
				pos += 3;
                        
				int crun	= 0;
				int cchExt	= 0;
				if( ( grbit & Option.RichText ) == Option.RichText )
				{
					crun = BitConverter.ToUInt16( data, pos );
					pos += 2;
				}
                        
				if( ( grbit & Option.ExtendedFormat ) == Option.ExtendedFormat )
				{
					cchExt = BitConverter.ToInt32( data, pos );
					pos += 4;
				}

				strbuff = "";

				while( cch > 0 )
				{
					if( ( grbit & Option.HighByte ) == Option.HighByte )
					{
						// Two bytes per character, cut at the record end: cch 10 with 6 bytes left
						// reads 3 characters and leaves cch 7 for the next Continue.
						int len = Math.Min( cch * 2, limit - pos );
						strbuff += Encoding.Unicode.GetString( data, pos, len );
						pos += len;
						cch -= len / 2;
					}
					else
					{
						int len = Math.Min( cch, limit - pos );
						strbuff += ANSIHandler.GetString(data, pos, len);
						pos += len;
						cch -= len;
					}
                            
					if( cch > 0 )
					{
						Continue cont = continues[++contpos] as Continue;
						limit = cont.Offset + cont.Size;
						pos = cont.Offset;
						// A continued string starts each new Continue with a fresh option byte
						// whose low bit replaces HighByte, so the remainder may switch between one
						// and two bytes per character.
						grbit = (Option) ( (byte)grbit & 0xFE | data[pos++] );
					}
				}
                        
				Strings[index++] = strbuff;
                        
				if( crun > 0 )
				{
					// Rich text runs are skipped, 4 bytes each in BIFF8 and 2 otherwise, moving to
					// the next Continue when a run starts at its end.
					if (globals.Version == WorkbookGlobals.BiffVersion.Biff8)
					{
						for (int j = 0; j < crun; j++)
						{
							if (pos == limit)
							{
								Continue cont = continues[++contpos] as Continue;
								limit = cont.Offset + cont.Size;
								pos = cont.Offset;
							}
							pos += 4;
						}          
					} 
					else
					{
						for (int j = 0; j < crun; j++)
						{
							if (pos == limit)
							{
								Continue cont = continues[++contpos] as Continue;
								limit = cont.Offset + cont.Size;
								pos = cont.Offset;
							}
							pos += 2;
						}          
					}
				}
                        
				// Extended data may straddle one boundary: cchExt 10 with 4 bytes left skips 6
				// bytes into the next Continue.
				if( pos + cchExt > limit )
				{
					cchExt -= limit - pos;
					Continue cont = continues[++contpos] as Continue;
					limit = cont.Offset + cont.Size;
					pos = cont.Offset;
				}
				pos += cchExt;
			}

			for( int i = 0; i < Strings.Length; i++ )
			{
				string str = Strings[i];
				if( str.IndexOf( '\n' ) > -1 )
				{
					Strings[i] = str.Replace( "\n", "\r\n" );
                        
				}
			}
		}
	}
}
