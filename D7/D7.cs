/*
 * Holds one configuration as a list of pages plus a name lookup, and converts it to and from XML,
 * either as indented text or as deflate-compressed bytes. Loading clears the current content
 * before reading. As a descriptor it is a root node with no parent, which accepts inner items but
 * cannot be edited as text, deleted or moved.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using Solvario;

namespace Level
{
	[Display("Mobile Application", "Mobilní aplikace", EnItem = "page", CzItem = "stránku"),
	Props("."), TypeConverter(typeof(D7Converter))]
	[XmlItem(0, typeof(D7.Page))]
	public partial class D7 : Notifying.WithDirtyFlag, IClearable, IListSource, IDescriptor
	{

		#region Members

		public const int MaxNameLength = 32;

		readonly PageList pages;
		internal C7 c7;
		/// <summary>
		/// Name lookup used by the indexer; Clear empties it along with the pages.
		/// </summary>
		readonly Dictionary<string, Named> space = new Dictionary<string, Named>();

		#endregion

		#region Constructors

		public D7() : base()
		{
			pages = new PageList(this);
		}

		#endregion

		#region IListSource

		bool IListSource.ContainsListCollection
			{ get { return true; } }

		IList IListSource.GetList()
			{ return pages; }

		#endregion

		#region Props

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlNo, Browsable(false), ReadOnly(true)]
		public PageList Pages { get { return pages; } }

		#endregion

		#region Name Space

		[XmlNo, Browsable(false)]
		public Named this[string name] {
			get {
				Named named;
				// Yields null for an unknown name; a null name makes the dictionary throw.
				return space.TryGetValue(name, out named) ? named : null;
			}
		}

		#endregion

		#region Containing

		public void Clear()
		{
			pages.Clear();
			space.Clear();
		}

		#endregion

		#region Serializing

		public string ToXml()
		{
			var b = new StringBuilder();
			using (var xml = XmlWriter.Create(b, new XmlWriterSettings { Indent = true })) {
				xml.WriteStartDocument();
				xml.WriteStartElement("level-display7");
				// Lang.Serializing is set only while writing and is reset in finally, even when
				// Write throws.
				Lang.Serializing = true;
				try { XmlPropsAttribute.Write(xml, this); }
				finally { Lang.Serializing = false; }
				xml.Close();
			}
			return b.ToString();
		}

		public byte[] ToArray()
		{
			var mem = new MemoryStream();
			// The deflate stream must be disposed before mem is read so the compressed tail is
			// flushed. MemoryStream.ToArray still works after the stream is closed.
			using (var deflate = new DeflateStream(mem, CompressionMode.Compress))
                using (var xml = XmlWriter.Create(deflate, new XmlWriterSettings { Indent = false, OmitXmlDeclaration = true })) {
					xml.WriteStartDocument();
					xml.WriteStartElement("level-display7");
					XmlPropsAttribute.Write(xml, this);
					xml.Close();
				}
			return mem.ToArray();
		}

		public void LoadXml(Stream s)
		{
			try {
				Lang.Serializing = true;
				using (var xml = XmlReader.Create(s)) {
					// Existing pages and names are cleared first, so loading replaces content
					// rather than appending to it.
					Clear();
					XmlPropsAttribute.Read(xml, this);
				}
			} finally { Lang.Serializing = false; }
		}

		/// <summary>
		/// Returns this so calls can be chained; LoadArray feeds a byte array through here.
		/// </summary>
		public D7 LoadDeflated(Stream s)
		{
			using (var deflate = new DeflateStream(s, CompressionMode.Decompress))
				LoadXml(deflate);
			return this;
		}

		public D7 LoadArray(byte[] data)
			{ return LoadDeflated(new MemoryStream(data)); }

		#endregion

		#region IDescriptor

		bool IDescriptor.SupportsTextValue
			{ get { return false; } }

		bool IDescriptor.IsReadOnly
			{ get { return false; } }

		string IDescriptor.TextValue
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		bool IDescriptor.CanDelete
			{ get { return false; } }

		void IDescriptor.Delete()
			{ throw new NotSupportedException(); }

		bool IDescriptor.IsMovable
			{ get { return false; } }

		bool IDescriptor.CanMove(bool up)
			{ return false; }

		void IDescriptor.Move(bool up)
			{ throw new NotSupportedException(); }

		bool IDescriptor.CanAddSibling
			{ get { return false; } }

		/// <summary>
		/// The root accepts inner items such as pages, but no siblings.
		/// </summary>
		bool IDescriptor.CanAddInner
			{ get { return true; } }

		object IDescriptor.Parent
			{ get { return null; } }

		[XmlNo, Browsable(false)]
		public C7 RelatedConfig {
			get { return c7; }
			set { c7 = value; }
		}

		#endregion

	}

}
