/*
 * Names the two ways to load XML: in memory or streaming.
 */
namespace DataStreamParser.Xml
{
	public enum LoadMethod { InMemory, Streaming }
}
