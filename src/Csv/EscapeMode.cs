/*
 * Names the two escape styles for CSV text: doubled or backslash.
 */
namespace DataStreamParser.Csv
{
	public enum EscapeMode { Doubled, Backslash };
}
