/*
 * Loads everything an XmlReader gives into a read-only XPathDocument and exposes it through an
 * XPathNavigator subclass whose members forward to that document's own navigator. The public
 * constructor reads the input before any navigation can start, so the XmlReader is positioned past
 * the document afterwards. Clones wrap a clone of the inner navigator, so position checks and
 * moves work between any wrappers taken from the same document.
 */
using System.Xml;
using System.Xml.XPath;

namespace DataStreamParser.Xml.RecordReaders.Streaming
{
	/// <summary>
	/// An XPathNavigator over the document that an XmlReader reads, loaded into an XPathDocument.
	/// </summary>
	internal class XmlReaderNavigator : XPathNavigator
	{
		/// <summary>
		/// The document navigator that every member forwards to; each wrapper holds its own, so
		/// moving one wrapper never moves a clone.
		/// </summary>
		private XPathNavigator navigator;

		public XmlReaderNavigator(XmlReader reader)
			: this(new XPathDocument(reader).CreateNavigator())
		{
		}

		/// <summary>
		/// Wraps an existing navigator as it is; Clone uses this to wrap the inner navigator's
		/// clone.
		/// </summary>
		private XmlReaderNavigator(XPathNavigator navigator)
		{
			this.navigator = navigator;
		}

		public override XPathNavigator Clone() { return new XmlReaderNavigator(navigator.Clone()); }

		/// <summary>
		/// Compares the inner navigators, so a navigator of any other class gives false even when
		/// it points at the same node.
		/// </summary>
		public override bool IsSamePosition(XPathNavigator other)
		{
			XmlReaderNavigator otherNavigator = other as XmlReaderNavigator;
			return otherNavigator != null && navigator.IsSamePosition(otherNavigator.navigator);
		}

		/// <summary>
		/// Moves only to another wrapper's position; for any other navigator the &amp;&amp;
		/// short-circuits, nothing moves and false is returned.
		/// </summary>
		public override bool MoveTo(XPathNavigator other)
		{
			XmlReaderNavigator otherNavigator = other as XmlReaderNavigator;
			return otherNavigator != null && navigator.MoveTo(otherNavigator.navigator);
		}

		public override bool MoveToFirstAttribute() { return navigator.MoveToFirstAttribute(); }
		public override bool MoveToNextAttribute() { return navigator.MoveToNextAttribute(); }
		public override bool MoveToFirstNamespace(XPathNamespaceScope namespaceScope) { return navigator.MoveToFirstNamespace(namespaceScope); }
		public override bool MoveToNextNamespace(XPathNamespaceScope namespaceScope) { return navigator.MoveToNextNamespace(namespaceScope); }
		public override bool MoveToNext() { return navigator.MoveToNext(); }
		public override bool MoveToPrevious() { return navigator.MoveToPrevious(); }
		public override bool MoveToFirstChild() { return navigator.MoveToFirstChild(); }
		public override bool MoveToParent() { return navigator.MoveToParent(); }
		public override bool MoveToId(string id) { return navigator.MoveToId(id); }
		public override XmlNameTable NameTable { get { return navigator.NameTable; } }
		public override string LocalName { get { return navigator.LocalName; } }
		public override string Name { get { return navigator.Name; } }
		public override string NamespaceURI { get { return navigator.NamespaceURI; } }
		public override string Prefix { get { return navigator.Prefix; } }
		public override string BaseURI { get { return navigator.BaseURI; } }
		public override bool IsEmptyElement { get { return navigator.IsEmptyElement; } }
		public override string Value { get { return navigator.Value; } }
		public override XPathNodeType NodeType { get { return navigator.NodeType; } }
	}
}
