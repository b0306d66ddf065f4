/*
 * Saves and loads settings objects as XML files whose location comes from a class attribute,
 * optionally compressed and passed through AesStream, with alternate and backup copies.
 * XmlFileAttribute holds the path, base folder, key and fallback paths, and picks which existing
 * file to read. XmlSettingsBase writes through XmlPropsAttribute, stacking a DeflateStream over an
 * AesStream over the file when a key is set, and uses a dirty flag so unchanged settings need not
 * be rewritten. A failed load yields a new instance. Data read from a fallback file is marked
 * dirty, so the next dirty save rewrites the main file. XmlLines stores a string list as indented
 * element text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.IO;
using System.IO.Compression;
using System.ComponentModel;
using SFolder = System.Environment.SpecialFolder;

namespace Solvario
{
    /// <summary>
    /// Because this derives from XmlRootAttribute, the name passed here becomes ElementName, which
    /// the save methods below use as the root element name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
    public class XmlNameAttribute : XmlRootAttribute
    {
        public XmlNameAttribute(string name): base(name)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
    public class XmlFileAttribute : XmlNameAttribute
    {
        /// <summary>
        /// Folder defaults to ApplicationData. Key, AltPath and BakPath stay null unless set as
        /// named arguments, and null turns off encryption, the alternate lookup and backups
        /// respectively.
        /// </summary>
        public XmlFileAttribute(string name, string path) : base(name)
        {
            Path = path;
            Folder = SFolder.ApplicationData;
        }

        /// <summary>
        /// Relative paths here and in AltPath and BakPath are resolved against
        /// Environment.GetFolderPath(Folder); rooted paths are used as given.
        /// </summary>
        public string Path { get; set; }

        public SFolder Folder { get; set; }

        /// <summary>
        /// When non-null, the file starts with 16 bytes taken from a new Guid, followed by
        /// deflate-compressed XML passed through AesStream; when null, the file is plain XML.
        /// </summary>
        public string Key { get; set; }

        public string AltPath { get; set; }

        public string BakPath { get; set; }

        /// <summary>
        /// Overload for callers that need only the path and not which candidate matched.
        /// </summary>
        public string FindPath()
        {
            Found found;
            return FindPath(out found);
        }

        /// <summary>
        /// Candidates are tried in the order main, AltPath, BakPath, and a candidate counts only if
        /// it exists and is longer than zero bytes, so a zero-length file is treated as missing.
        /// Example: the main file is 0 bytes, AltPath is unset and the backup has content, so this
        /// returns the backup path with found = Bak.
        /// </summary>
        public string FindPath(out Found found)
        {
            string path = Path;
            if (!System.IO.Path.IsPathRooted(path))
            {
                path = System.IO.Path.Combine(Environment.GetFolderPath(Folder), path);
            }
            if (File.Exists(path) && new FileInfo(path).Length > 0)
            {
                found = Found.Main;
                return path;
            }

            string alt = AltPath;
            if (alt != null)
            {
                if (!System.IO.Path.IsPathRooted(alt))
                {
                    alt = System.IO.Path.Combine(Environment.GetFolderPath(Folder), alt);
                }
                if (File.Exists(alt) && new FileInfo(alt).Length > 0)
                {
                    found = Found.Alt;
                    return alt;
                }
            }

            string bak = BakPath;
            if (bak != null)
            {
                if (!System.IO.Path.IsPathRooted(bak))
                {
                    bak = System.IO.Path.Combine(Environment.GetFolderPath(Folder), bak);
                }
                if (File.Exists(bak) && new FileInfo(bak).Length > 0)
                {
                    found = Found.Bak;
                    return bak;
                }
            }

            // When nothing usable exists, the resolved main path is still returned with found =
            // None; loading it then fails, and the generic loaders fall back to a new instance.
            found = Found.None;
            return path;
        }

        /// <summary>
        /// Returns true only when AltPath is set and a file exists there and gets deleted. Unlike
        /// FindPath, it ignores the file's length, and exceptions from File.Delete propagate.
        /// </summary>
        public bool DeleteAlt()
        {
            string alt = AltPath;
            if (alt == null)
            {
                return false;
            }
            if (!System.IO.Path.IsPathRooted(alt))
            {
                alt = System.IO.Path.Combine(Environment.GetFolderPath(Folder), alt);
            }
            if (!File.Exists(alt))
            {
                return false;
            }
            File.Delete(alt);
            return true;
        }

        public enum Found
        {
            None,
            Main,
            Alt,
            Bak,
        }

        /// <summary>
        /// Writes through XmlPropsAttribute using only the attribute's Path, ElementName and
        /// Folder, so Key and BakPath play no part on this route.
        /// </summary>
        public static void Serialize(object it)
        {
            var a = TYPE.GetAttribute<XmlFileAttribute>(it.GetType());
            XmlPropsAttribute.Serialize(it, a.Path, a.ElementName, a.Folder);
        }

        /// <summary>
        /// Reads from whichever file FindPath picks, which may be the alternate or backup copy; Key
        /// is not passed here.
        /// </summary>
        public static object Deserialize(System.Type t)
        {
            return XmlPropsAttribute.Deserialize(TYPE.GetAttribute<XmlFileAttribute>(t).FindPath(), t);
        }

        public static void Deserialize(object it)
        {
            XmlPropsAttribute.Deserialize(TYPE.GetAttribute<XmlFileAttribute>(it.GetType()).FindPath(), it);
        }
    }

    /// <summary>
    /// Base for settings classes carrying XmlFileAttribute. The inherited dirty flag records
    /// unsaved changes; it is cleared after a successful load and at the start of each
    /// parameterless or path-taking save.
    /// </summary>
    public class XmlSettingsBase : Notifying.WithDirtyFlag
    {
        /// <summary>
        /// The root element is opened here and the properties are written inside it by
        /// XmlPropsAttribute.Write. Closing the writer ends any still-open elements. Because
        /// CloseOutput is left false, the stream stays open so the caller can close its deflate and
        /// AES layers in order.
        /// </summary>
        protected void XmlSerialize(Stream s, string root)
        {
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter wr = XmlWriter.Create(s, settings))
            {
                wr.WriteStartDocument();
                wr.WriteStartElement(root);
                XmlPropsAttribute.Write(wr, (object)this);
                wr.Close();
            }
        }

        /// <summary>
        /// Any exception from XmlPropsAttribute.Read is swallowed and yields null. On success the
        /// dirty flag is cleared, so the loaded object starts out unmodified even if reading set
        /// properties.
        /// </summary>
        protected static XmlSettingsBase XmlDeserialize(Stream s, System.Type t)
        {
            using (XmlReader rd = XmlReader.Create(s))
            {
                XmlSettingsBase it = null;
                try
                {
                    it = (XmlSettingsBase)XmlPropsAttribute.Read(rd, t);
                }
                catch
                {
                }
                rd.Close();
                if (it != null)
                {
                    it.dirty = false;
                }
                return it;
            }
        }

        /// <summary>
        /// These overloads fill in no key, ApplicationData and no backup path for the full overload
        /// below.
        /// </summary>
        protected void XmlSerialize(string path, string root)
        {
            XmlSerialize(path, root, null, SFolder.ApplicationData, null);
        }

        protected void XmlSerialize(string path, string root, string key)
        {
            XmlSerialize(path, root, key, SFolder.ApplicationData, null);
        }

        protected void XmlSerialize(string path, string root, SFolder fldr)
        {
            XmlSerialize(path, root, null, fldr, null);
        }

        protected void XmlSerialize(string path, string root, string key, SFolder fldr)
        {
            XmlSerialize(path, root, key, fldr, null);
        }

        /// <summary>
        /// Writes the object to path and creates any missing directories for both the main and
        /// backup locations. When bak is non-empty and the current file has content, that file is
        /// first moved to bak, replacing an older backup.
        /// </summary>
        protected void XmlSerialize(string path, string root, string key, SFolder fldr, string bak)
        {
            if (!System.IO.Path.IsPathRooted(path))
            {
                path = System.IO.Path.Combine(Environment.GetFolderPath(fldr), path);
            }
            string dir = System.IO.Path.GetDirectoryName(path);
            if (dir != null && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // An empty current file is not moved, so an existing backup is kept instead of being
            // replaced by an empty one.
            if (bak != null && bak.Length > 0)
            {
                if (!System.IO.Path.IsPathRooted(bak))
                {
                    bak = System.IO.Path.Combine(Environment.GetFolderPath(fldr), bak);
                }
                string bakDir = System.IO.Path.GetDirectoryName(bak);
                if (bakDir != null && !Directory.Exists(bakDir))
                {
                    Directory.CreateDirectory(bakDir);
                }
                if (File.Exists(path) && new FileInfo(path).Length > 0)
                {
                    if (File.Exists(bak))
                    {
                        File.Delete(bak);
                    }
                    File.Move(path, bak);
                }
            }
            // FileMode.Create truncates an existing file, so the main file is incomplete until the
            // write finishes; the backup moved aside above is what FindPath falls back to if the
            // main file is left empty.
            using (Stream fs = new FileStream(path, FileMode.Create))
            {
                Stream s = fs;
                AesStream aes = null;
                DeflateStream deflate = null;
                // With a key, 16 bytes from a new Guid are written unencrypted at the start of the
                // file and the same array is handed to AesStream. The XML is compressed by
                // DeflateStream before it reaches AesStream, and the reader expects exactly this
                // layout.
                if (key != null)
                {
                    byte[] iv = Guid.NewGuid().ToByteArray();
                    fs.Write(iv, 0, 16);
                    aes = new AesStream(fs, new AES(key), iv, iv, false);
                    s = deflate = new DeflateStream(aes, CompressionMode.Compress);
                }
                XmlSerialize(s, root);
                // The order matters: the DeflateStream is closed first so its last compressed
                // block reaches the AesStream, which is closed next, before the file itself.
                if (deflate != null)
                {
                    deflate.Close();
                }
                if (aes != null)
                {
                    aes.Close();
                }
                fs.Close();
            }
        }

        /// <summary>
        /// Overloads defaulting to no key and ApplicationData.
        /// </summary>
        protected static XmlSettingsBase XmlDeserialize(string path, System.Type t)
        {
            return XmlDeserialize(path, t, null, SFolder.ApplicationData);
        }

        protected static XmlSettingsBase XmlDeserialize(string path, System.Type t, string key)
        {
            return XmlDeserialize(path, t, key, SFolder.ApplicationData);
        }

        protected static XmlSettingsBase XmlDeserialize(string path, System.Type t, SFolder fldr)
        {
            return XmlDeserialize(path, t, null, fldr);
        }

        /// <summary>
        /// Returns null on any failure, such as a missing file or unreadable content, because every
        /// exception is caught. Relative paths are joined to the folder with a forward slash
        /// through STR.Invariant, not with Path.Combine.
        /// </summary>
        protected static XmlSettingsBase XmlDeserialize(string path, System.Type t, string key, SFolder fldr)
        {
            try
            {
                if (!System.IO.Path.IsPathRooted(path))
                {
                    path = STR.Invariant("{0}/{1}", new object[] { Environment.GetFolderPath(fldr), path });
                }
                using (Stream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    Stream s = fs;
                    AesStream aes = null;
                    DeflateStream deflate = null;
                    if (key != null)
                    {
                        // The first 16 bytes are read back as the array the writer stored; the
                        // remaining bytes go through AesStream and then DeflateStream, the reverse
                        // of the write path.
                        byte[] iv = new byte[16];
                        ARR.ReadAll(fs, iv, 0, 16);
                        aes = new AesStream(fs, new AES(key), iv, iv, false);
                        s = deflate = new DeflateStream(aes, CompressionMode.Decompress);
                    }
                    XmlSettingsBase it = XmlDeserialize(s, t);
                    if (deflate != null)
                    {
                        deflate.Close();
                    }
                    if (aes != null)
                    {
                        aes.Close();
                    }
                    fs.Close();
                    return it;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Full save using every setting of the class's XmlFileAttribute, including Key and
        /// BakPath. The dirty flag is cleared before the write starts.
        /// </summary>
        public void XmlSerialize()
        {
            dirty = false;
            var a = TYPE.GetAttribute<XmlFileAttribute>(GetType());
            XmlSerialize(a.Path, a.ElementName, a.Key, a.Folder, a.BakPath);
        }

        /// <summary>
        /// Skips the write when nothing is marked dirty, so callers can invoke it without checking
        /// the flag themselves.
        /// </summary>
        public void XmlSerializeDirty()
        {
            if (IsDirty)
            {
                XmlSerialize();
            }
        }

        /// <summary>
        /// Loads from the file FindPath selects, which has already joined a relative path with the
        /// attribute's Folder, so only Key needs passing. If nothing can be read, a new instance
        /// from TYPE.New is returned. If the chosen file was AltPath or BakPath, the result is
        /// marked dirty so the next XmlSerializeDirty rewrites the main Path. An instance made
        /// because no file existed (found None) stays clean.
        /// </summary>
        public static T XmlDeserialize<T>() where T : XmlSettingsBase
        {
            System.Type t = typeof(T);
            var a = TYPE.GetAttribute<XmlFileAttribute>(t);
            XmlFileAttribute.Found found;
            T it = XmlDeserialize(a.FindPath(out found), t, a.Key) as T;
            if (it == null)
            {
                it = (T)TYPE.New(t);
            }
            if (found != XmlFileAttribute.Found.Main && found != XmlFileAttribute.Found.None)
            {
                it.IsDirty = true;
            }
            return it;
        }

        /// <summary>
        /// When STR.IsNullOrEmpty(path) holds, FindPath chooses the file. An explicit path leaves
        /// found at None, so a result loaded from it is never marked dirty. The attribute's Folder
        /// is passed here because an explicit relative path is still unresolved.
        /// </summary>
        public static T XmlDeserialize<T>(string path) where T : XmlSettingsBase
        {
            System.Type t = typeof(T);
            var a = TYPE.GetAttribute<XmlFileAttribute>(t);
            XmlFileAttribute.Found found = XmlFileAttribute.Found.None;
            T it = XmlDeserialize(STR.IsNullOrEmpty(path) ? a.FindPath(out found) : path, t, a.Key, a.Folder) as T;
            if (it == null)
            {
                it = (T)TYPE.New(t);
            }
            if (found != XmlFileAttribute.Found.Main && found != XmlFileAttribute.Found.None)
            {
                it.IsDirty = true;
            }
            return it;
        }

        /// <summary>
        /// Saves to an explicit path or, when it is empty, to the attribute's Path. BakPath is not
        /// passed, so this overload never makes a backup.
        /// </summary>
        public void XmlSerialize(string path)
        {
            dirty = false;
            var a = TYPE.GetAttribute<XmlFileAttribute>(GetType());
            XmlSerialize(STR.IsNullOrEmpty(path) ? a.Path : path, a.ElementName, a.Key, a.Folder);
        }

        public void XmlSerializeDirty(string path)
        {
            if (IsDirty)
            {
                XmlSerialize(path);
            }
        }

        /// <summary>
        /// Same as the stream reader above, but err is forwarded to XmlPropsAttribute.Read; an
        /// exception that escapes Read is still swallowed and gives null.
        /// </summary>
        protected static XmlSettingsBase XmlDeserialize(Stream s, System.Type t, Func<Exception, bool> err)
        {
            using (XmlReader rd = XmlReader.Create(s))
            {
                XmlSettingsBase it = null;
                try
                {
                    it = (XmlSettingsBase)XmlPropsAttribute.Read(rd, t, err);
                }
                catch
                {
                }
                rd.Close();
                if (it != null)
                {
                    it.dirty = false;
                }
                return it;
            }
        }

        protected static XmlSettingsBase XmlDeserialize(string path, System.Type t, Func<Exception, bool> err)
        {
            return XmlDeserialize(path, t, null, SFolder.ApplicationData, err);
        }

        protected static XmlSettingsBase XmlDeserialize(string path, System.Type t, string key, Func<Exception, bool> err)
        {
            return XmlDeserialize(path, t, key, SFolder.ApplicationData, err);
        }

        protected static XmlSettingsBase XmlDeserialize(string path, System.Type t, SFolder fldr, Func<Exception, bool> err)
        {
            return XmlDeserialize(path, t, null, fldr, err);
        }

        /// <summary>
        /// Same file layout and failure handling as the keyed reader without err, with err
        /// forwarded to the stream-level reader.
        /// </summary>
        protected static XmlSettingsBase XmlDeserialize(string path, System.Type t, string key, SFolder fldr, Func<Exception, bool> err)
        {
            try
            {
                if (!System.IO.Path.IsPathRooted(path))
                {
                    path = STR.Invariant("{0}/{1}", new object[] { Environment.GetFolderPath(fldr), path });
                }
                using (Stream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    Stream s = fs;
                    AesStream aes = null;
                    DeflateStream deflate = null;
                    if (key != null)
                    {
                        byte[] iv = new byte[16];
                        ARR.ReadAll(fs, iv, 0, 16);
                        aes = new AesStream(fs, new AES(key), iv, iv, false);
                        s = deflate = new DeflateStream(aes, CompressionMode.Decompress);
                    }
                    XmlSettingsBase it = XmlDeserialize(s, t, err);
                    if (deflate != null)
                    {
                        deflate.Close();
                    }
                    if (aes != null)
                    {
                        aes.Close();
                    }
                    fs.Close();
                    return it;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Same fallback and dirty rules as the parameterless XmlDeserialize&lt;T&gt;, with err
        /// forwarded.
        /// </summary>
        public static T XmlDeserialize<T>(Func<Exception, bool> err) where T : XmlSettingsBase
        {
            System.Type t = typeof(T);
            var a = TYPE.GetAttribute<XmlFileAttribute>(t);
            XmlFileAttribute.Found found;
            T it = XmlDeserialize(a.FindPath(out found), t, a.Key, err) as T;
            if (it == null)
            {
                it = (T)TYPE.New(t);
            }
            if (found != XmlFileAttribute.Found.Main && found != XmlFileAttribute.Found.None)
            {
                it.IsDirty = true;
            }
            return it;
        }

        public static T XmlDeserialize<T>(string path, Func<Exception, bool> err) where T : XmlSettingsBase
        {
            System.Type t = typeof(T);
            var a = TYPE.GetAttribute<XmlFileAttribute>(t);
            XmlFileAttribute.Found found = XmlFileAttribute.Found.None;
            T it = XmlDeserialize(STR.IsNullOrEmpty(path) ? a.FindPath(out found) : path, t, a.Key, a.Folder, err) as T;
            if (it == null)
            {
                it = (T)TYPE.New(t);
            }
            if (found != XmlFileAttribute.Found.Main && found != XmlFileAttribute.Found.None)
            {
                it.IsDirty = true;
            }
            return it;
        }

        /// <summary>
        /// The callback collects each reported exception and returns false once more than 20 are
        /// held. If any were reported, errors receives the header, the attribute's configured Path
        /// (not necessarily the file FindPath chose) and one line per exception; otherwise errors
        /// is null.
        /// </summary>
        public static T Load<T>(out string errors, string header = null) where T : XmlSettingsBase
        {
            var xs = new FireList<Exception>();
            T it = XmlDeserialize<T>(ex =>
            {
                xs.Add(ex);
                return xs.Count <= 20;
            });
            if (xs.Count > 0)
            {
                var sb = new StringBuilder();
                if (header == null)
                {
                    // The default header is picked by Lang.cz from two built-in wordings.
                    header = Lang.cz ? "Nalezeny chyby v souboru nastavení!" : "There were some errors in settings file!";
                }
                STR.add(STR.cln(STR.add(sb, header)), Lang.cz ? "Cesta k souboru: " : "Path to the file: ");
                var a = TYPE.GetAttribute<XmlFileAttribute>(typeof(T));
                STR.add(STR.ln(STR.add(sb, a.Path)), Lang.cz ? "Chyby:" : "Errors:");
                int n = 0;
                foreach (Exception ex in xs)
                {
                    // At most 20 messages are listed; with 22 or more, a count of the rest takes
                    // the 21st slot. Example: 30 exceptions give 20 messages, then "... (10
                    // more)". With exactly 21, all are listed, since a summary would save no line.
                    if (++n > 20 && xs.Count > 21)
                    {
                        // For the Lang.cz wording, a Count below 25 (fewer than 5 remaining)
                        // selects the first of two text forms.
                        STR.add(STR.ln(sb), Lang.cz ? (xs.Count < 25 ? "... (další {0})" : "... (dalších {0})") : "... ({0} more)", new object[] { xs.Count - 20 });
                        break;
                    }
                    STR.add(STR.ln(sb), ex.Message);
                }
                errors = sb.ToString();
            }
            else
            {
                errors = null;
            }
            return it;
        }

        /// <summary>
        /// Non-generic form for children whose parent is typed only as XmlSettingsBase.
        /// </summary>
        public class Sub : Sub<XmlSettingsBase>
        {
            protected Sub(XmlSettingsBase parent) : base(parent)
            {
            }
        }

        /// <summary>
        /// Child settings object held by a parent. Any property change marks both the child and the
        /// parent dirty, so the parent's XmlSerializeDirty saves it. The parent must be non-null,
        /// because OnPropertyChanged uses it without a check.
        /// </summary>
        public class Sub<B> : Notifying.WithDirtyFlag where B : XmlSettingsBase
        {
            protected B parent;

            protected Sub(B parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// The component-model attributes keep Parent out of property grids and designer
            /// serialization.
            /// </summary>
            [XmlNo]
            [Browsable(false)]
            [ReadOnly(true)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public B Parent
            {
                get { return parent; }
            }

            protected override void OnPropertyChanged(string prop)
            {
                dirty = true;
                parent.dirty = true;
                base.OnPropertyChanged(prop);
            }
        }
    }

    /// <summary>
    /// A string list that serializes as the text of one XML element, one trimmed non-empty entry
    /// per line, plus any properties exposed as XML attributes. The static fields cache reflection
    /// handles into XmlWriter internals; they are shared by all instances and guarded by wrlock.
    /// </summary>
    [XmlProps("")]
    [Props("")]
    public class XmlLines : FireList<string>, IEquatable<XmlLines>, IXmlSerializable
    {
        /// <summary>
        /// When set, this replaces the whitespace that WriteXml would otherwise derive from the
        /// writer before each line.
        /// </summary>
        protected string xmlIndent;
        private static System.Type wrType;
        private static FieldInfo fiWriter;
        private static FieldInfo fiLevel;
        private static FieldInfo fiChars;
        private static readonly object wrlock = new object();

        public XmlLines()
        {
        }

        /// <summary>
        /// Splits s into lines, trims each and drops blank ones. Example: " a \n\n b " gives two
        /// entries, "a" and "b".
        /// </summary>
        public XmlLines(string s)
        {
            foreach (string line in STR.SplitLines(s))
            {
                string trimmed = line.Trim();
                if (trimmed.Length > 0)
                {
                    Add(trimmed);
                }
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (string line in this)
            {
                STR.add(STR.ln(sb), line);
            }
            return sb.ToString();
        }

        public bool Equals(XmlLines other)
        {
            return EqualsCore(other);
        }

        public override bool Equals(object other)
        {
            return EqualsCore(other as XmlLines);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Accepts either an element, with or without attributes, or a non-element node such as an
        /// attribute, whose Value is used as the text. Parsed lines are appended to the current
        /// content rather than replacing it.
        /// </summary>
        public void ReadXml(XmlReader rd)
        {
            bool isElement = rd.NodeType == XmlNodeType.Element;
            string text;
            if (!isElement || !rd.HasAttributes)
            {
                text = isElement ? rd.ReadElementContentAsString() : rd.Value;
            }
            else
            {
                // Each attribute must map to a descriptor from GetAttrsDict. An unknown name makes
                // the dictionary lookup throw, and that is rethrown as InvalidOperationException
                // naming the attribute. ReadValue gets a null err callback.
                Dictionary<string, XmlPropDesc> attrs = XmlPropsAttribute.GetAttrsDict(GetType());
                while (rd.MoveToNextAttribute())
                {
                    string name = rd.LocalName;
                    XmlPropDesc desc;
                    try
                    {
                        desc = attrs[name];
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException("Unknown attribute '" + name + "'", ex);
                    }
                    try
                    {
                        desc.ReadValue(rd, this, null);
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException("Error reading attribute '" + name + "'", ex);
                    }
                }
                // The reader must return to the element first, because ReadElementContentAsString
                // is only valid on an element node.
                rd.MoveToElement();
                text = rd.ReadElementContentAsString();
            }
            foreach (string line in STR.SplitLines(text))
            {
                string trimmed = line.Trim();
                if (trimmed.Length > 0)
                {
                    Add(trimmed);
                }
            }
        }

        /// <summary>
        /// Attribute-backed properties are written first, since XmlWriter accepts attributes only
        /// before content. Then each line is written after a newline and indentation, and finally
        /// whitespace before the closing tag.
        /// </summary>
        public void WriteXml(XmlWriter wr)
        {
            string indent = xmlIndent;
            string endIndent = null;
            if (indent == null)
            {
                // To match the surrounding indentation, private writer fields are read by
                // reflection. If the writer type has a private "writer" field, that inner object
                // is inspected, and its "indentLevel" and "indentChars" are read. Any failure
                // falls back to fixed indentation of four spaces for lines and two for the closing
                // tag.
                try
                {
                    object writer = wr;
                    System.Type type = wr.GetType();
                    lock (wrlock)
                    {
                        if (wrType == type)
                        {
                            // For a writer type seen on the previous call, only the inner writer
                            // is fetched, and the cached fiLevel and fiChars are reused.
                            writer = fiWriter.GetValue(wr);
                        }
                        else
                        {
                            wrType = type;
                            fiWriter = null;
                            fiLevel = null;
                            fiChars = null;
                            fiWriter = type.GetField("writer", BindingFlags.Instance | BindingFlags.NonPublic);
                            if (fiWriter != null)
                            {
                                writer = fiWriter.GetValue(wr);
                            }
                            fiLevel = writer.GetType().GetField("indentLevel", BindingFlags.Instance | BindingFlags.NonPublic);
                            fiChars = writer.GetType().GetField("indentChars", BindingFlags.Instance | BindingFlags.NonPublic);
                        }
                        int level = (int)fiLevel.GetValue(writer);
                        string chars;
                        try
                        {
                            chars = (string)fiChars.GetValue(writer);
                        }
                        catch
                        {
                            // When indentChars cannot be read, two spaces per level are assumed.
                            chars = "  ";
                        }
                        // Lines sit at the writer's current level, and the closing tag one level
                        // shallower.
                        indent = "\n" + STR.mpy(chars, level);
                        endIndent = "\n" + STR.mpy(chars, level - 1);
                    }
                }
                catch
                {
                    indent = "\n    ";
                    endIndent = "\n  ";
                }
            }
            foreach (XmlPropDesc desc in XmlPropsAttribute.GetAttrs(GetType()))
            {
                if (desc.ShouldSerializeValue(this))
                {
                    desc.WriteValue(wr, this);
                }
            }
            foreach (string line in this)
            {
                wr.WriteWhitespace(indent);
                wr.WriteString(line);
            }
            wr.WriteWhitespace(endIndent);
        }
    }
}
