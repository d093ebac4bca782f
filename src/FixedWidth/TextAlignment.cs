/*
 * Names the two alignments for fixed-width text: left or right.
 */
namespace DataStreamParser.FixedWidth
{
	public enum TextAlignment { Left, Right }
}
