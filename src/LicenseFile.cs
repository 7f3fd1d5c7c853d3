/*
 * Keeps a set of licenses together with free-form meta values, editor state, resources, an
 * optional theme and an optional template license, and stores them as XML, either as plain text or
 * as one length-prefixed encrypted block. Loading runs from Load(path) through Load(stream) into
 * LoadFromXml, and saving runs from Save(path, ...) through the private Save(stream, ...) into
 * ToXmlString. Paths that start with a string-table prefix go to isolated storage under hashed
 * names. A failed plain save can fall back to a shared mirror folder or to isolated storage.
 * Change events from the child collections, the theme and the template license are raised again
 * through one Changed event, with the sender pushed onto the event path. Once MakeReadOnly has
 * run, the setters and loads that call AssertNotReadOnly throw.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Reflection;
using System.Web;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Microsoft.Win32.SafeHandles;


namespace DeployLX.Licensing.v3 {
    [Serializable]
    [ComVisible(true)]
    internal sealed class LicenseFile : IDisposable, ICloneable, IChangeNotifier {

        /// <summary>
        /// Set only by MakeReadOnly and never cleared here. AssertNotReadOnly checks it before
        /// guarded setters, Load(Stream) and LoadFromXml.
        /// </summary>
        private bool _isReadOnly;
        /// <summary>
        /// Subscribers of the explicit IChangeNotifier.Changed event. It is null when there are
        /// none, so each OnChanged overload checks it before building event args.
        /// </summary>
        private ChangeEventHandler _changed;
        /// <summary>
        /// Created once, on the first Add, and then reused. Because it is the same delegate
        /// instance, the unsubscribe on Remove detaches exactly what Add attached.
        /// </summary>
        private ChangeEventHandler _bubbleHandler;
        /// <summary>
        /// Blocks Dispose from running again while the licenses are being disposed. It is reset at
        /// the end, so a later Dispose call runs the loop again.
        /// </summary>
        private bool _disposing;
        /// <summary>
        /// Written as the root id attribute. When it is missing, ToXmlString or LoadFromXml fills
        /// it with a new GUID.
        /// </summary>
        private string _id;
        private LicenseValuesDictionary _metaValues;
        /// <summary>
        /// Read and written as its own element, but neither Clear nor LoadFromXml empties it, and
        /// the constructor does not hook its Changed event.
        /// </summary>
        private LicenseValuesDictionary _editorState;
        /// <summary>
        /// Full path of the last successful load or save, or the prefixed name for isolated
        /// storage. It is null until then and after Clear.
        /// </summary>
        internal string _location;
        /// <summary>
        /// Physical disk path behind an isolated-storage stream, read by reflection. It stays null
        /// for plain paths or when that lookup fails. Save and Delete use it to reset attributes on
        /// the real file.
        /// </summary>
        private string _isfLocation;
        /// <summary>
        /// Identifier read from the XML. On load it is compared with GetFileId of the current
        /// stream to set LocationState, and zero means no identifier was stored.
        /// </summary>
        private ulong _fileId;
        /// <summary>
        /// Where the data lived before being saved somewhere else. The save fallbacks and
        /// SaveOnValid set it, and Delete(includeOriginal) follows it.
        /// </summary>
        private string _originalLocation;
        /// <summary>
        /// Preferred target path that SaveOnValid uses when SaveTo includes the Ephemeral flag.
        /// </summary>
        private string _suggestedSaveLocation;
        /// <summary>
        /// Flag value. Specified is the default and is left out of the XML, so a missing attribute
        /// reads back as Specified.
        /// </summary>
        private LicenseSaveTarget _saveTo;
        private SecureLicenseCollection _licenses;
        /// <summary>
        /// Original when the stored file id matches the current physical id, Cloned when they
        /// differ, and Unknown when no id was stored. SaveOnValid forces Original.
        /// </summary>
        private LicenseLocationState _locationState;
        private int _releaseVersion;
        /// <summary>
        /// Defaults to true in the constructor. It is written to XML only when false, so a missing
        /// attribute means true.
        /// </summary>
        private bool _autoIncrementReleaseVersion;
        private LicenseResourceCollection _resources;
        /// <summary>
        /// Flag set. Only SetAsEmbedded adds Embedded, and Clear resets the whole value to zero.
        /// </summary>
        private LicenseDisposition _disposition;
        /// <summary>
        /// Null until a theme is loaded or set. The SuperFormTheme getter creates a default one on
        /// demand.
        /// </summary>
        private SuperFormTheme _superFormTheme;
        /// <summary>
        /// A license kept apart from Licenses. It is flagged IsTemplate and serialized inside its
        /// own wrapper element after everything else.
        /// </summary>
        private SecureLicense _templateLicense;

        /// <summary>
        /// Explicit interface event. lock (this) serializes subscribe and unsubscribe, but raising
        /// the event in OnChanged is not done under the lock.
        /// </summary>
        event ChangeEventHandler IChangeNotifier.Changed {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add {
                lock (this) {
                    _changed += value;
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove {
                lock (this) {
                    _changed -= value;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnChanged(ChangeEventArgs e) {
            // Forwards an event that a child already built and extended, without creating new
            // args.
            if (_changed != null) {
                _changed(this, e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnChanged(object sender, string property, object item, System.ComponentModel.CollectionChangeAction action) {
            if (_changed != null) {
                ChangeEventArgs e = new ChangeEventArgs(property, this, item, action);
                e.GetPath().Push(sender);
                _changed(this, e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnChanged(string property) {
            if (_changed != null) {
                ChangeEventArgs e = new ChangeEventArgs(property, this);
                e.GetPath().Push(this);
                _changed(this, e);
            }
        }


        /// <summary>
        /// Hooks each collection's Changed event so that adds and removes surface as file changes.
        /// Editor state is created but not hooked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseFile() {
            _editorState = new LicenseValuesDictionary();
            _autoIncrementReleaseVersion = true;
            _licenses = new SecureLicenseCollection(this);
            _licenses.Changed += new ListChangedHandler(_licenses_Changed);
            _metaValues = new LicenseValuesDictionary();
            _metaValues.Changed += new ListChangedHandler(_metaValues_Changed);
            _resources = new LicenseResourceCollection();
            _resources.Changed += new ListChangedHandler(_resources_Changed);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _resources_Changed(object sender, ListChangeEventArgs e) {
            // Reports the collection change first, then hooks or unhooks the item, so later edits
            // inside the resource bubble up too.
            OnChanged(sender, StringTable.GetString(266), e.GetItem(), e.GetAction());
            AttachChangeBubbler(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _licenses_Changed(object sender, ListChangeEventArgs e) {
            // The license collection uses the same property name as the root XML element.
            OnChanged(sender, StringTable.GetString(288), e.GetItem(), e.GetAction());
            AttachChangeBubbler(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AttachChangeBubbler(ListChangeEventArgs e) {
            IChangeNotifier n = e.GetItem() as IChangeNotifier;
            if (e.GetAction() == System.ComponentModel.CollectionChangeAction.Add) {
                if (_bubbleHandler == null) { _bubbleHandler = new ChangeEventHandler(BubbleChanged); }
                n.Changed += _bubbleHandler;
            } else if (e.GetAction() == System.ComponentModel.CollectionChangeAction.Remove) {
                n.Changed -= _bubbleHandler;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BubbleChanged(object sender, ChangeEventArgs e) {
            // Pushing the child keeps a chain in the path: the inner change, then the item, then
            // the file that raises the event.
            e.GetPath().Push(sender);
            OnChanged(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _metaValues_Changed(object sender, ListChangeEventArgs e) {
            // Meta value changes are reported, but their items are not hooked for bubbling.
            OnChanged(sender, StringTable.GetString(308), e.GetItem(), e.GetAction());
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseFile(string fileName) : this() {
            this.Load(fileName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseFile(string fileName, bool tryShared) : this() {
            // Follows the shared and isolated-storage lookup order of Load(string, bool).
            this.Load(fileName, tryShared);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose() {
            if (_disposing) { return; }
            _disposing = true;
            foreach (SecureLicense l in _licenses) {
                l.Dispose();
            }
            _licenses.Clear();
            GC.SuppressFinalize(this);
            _disposing = false;
        }

        public string Id {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _id; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                AssertNotReadOnly();
                // Comparing before assigning keeps a repeated assignment of the same value from
                // raising Changed.
                if (_id != value) {
                    _id = value;
                    OnChanged(StringTable.GetString(332));
                }
            }
        }

        public bool IsEmbedded {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (_disposition & LicenseDisposition.Embedded) != 0; }
        }

        /// <summary>
        /// Any free values you want to store
        /// </summary>
        public LicenseValuesDictionary MetaValues {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _metaValues; }
        }

		[EditorBrowsable(EditorBrowsableState.Never)]
        public LicenseValuesDictionary EditorState {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _editorState; }
        }

        /// <summary>
        /// This will return the full path to the license file for user-confirmation purposes.
        /// </summary>
        public string Location {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _location; }
        }
        
        public string DisplayLocation {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // A localized placeholder when the file was never loaded or saved. The embedded
                // placeholder is used only when the disposition is exactly Embedded, so Embedded
                // combined with another flag falls through to the path.
                if (_location == null) { return LocalizedText.Format(StringTable.GetString(340), new object[0]); }
                if (_disposition == LicenseDisposition.Embedded) { return LocalizedText.Format(StringTable.GetString(352), new object[0]); }
                return _location;
            }
        }
        
        /// <summary>
        /// Used to track changes to the location
        /// </summary>
        public string OriginalLocation {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _originalLocation; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                if (_originalLocation != value) {
                    _originalLocation = value;
                    OnChanged(StringTable.GetString(390));
                }
            }
        }
        
        /// <summary>
        /// This is the suggested save location
        /// </summary>
        public string SuggestedSaveLocation {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _suggestedSaveLocation; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                if (_suggestedSaveLocation != value) {
                    _suggestedSaveLocation = value;
                    OnChanged(StringTable.GetString(426));
                }
            }
        }

        public LicenseSaveTarget SaveTo {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _saveTo; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                AssertNotReadOnly();
                if (_saveTo != value) {
                    _saveTo = value;
                    OnChanged(StringTable.GetString(472));
                }
            }
        }


        /// <summary>
        /// Returns a collection containing all the licenses in this file
        /// </summary>
        public SecureLicenseCollection Licenses {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _licenses; }
        }

        public LicenseLocationState LocationState {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _locationState; }
        }

        public int ReleaseVersion {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _releaseVersion; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                AssertNotReadOnly();
                if (_releaseVersion != value) {
                    _releaseVersion = value;
                    OnChanged(StringTable.GetString(488));
                }
            }
        }

        public bool AutoIncrementReleaseVersion {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _autoIncrementReleaseVersion; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                AssertNotReadOnly();
                if (_autoIncrementReleaseVersion != value) {
                    _autoIncrementReleaseVersion = value;
                    OnChanged(StringTable.GetString(520));
                }
            }
        }

        public LicenseResourceCollection Resources {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _resources; }
        }
        
        public LicenseDisposition Disposition {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _disposition; }
        }

        public SuperFormTheme SuperFormTheme {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // Creates a default theme lazily through SetTheme(null). This does not raise
                // Changed or check read-only, so even a read-only file returns a theme.
                if (_superFormTheme == null) { this.SetTheme(null); }
                return _superFormTheme;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                AssertNotReadOnly();
                if (_superFormTheme != value) {
                    // Assigning null when a theme exists installs a new default theme rather than
                    // clearing it, because SetTheme replaces null.
                    SetTheme(value);
                    OnChanged(StringTable.GetString(578));
                }

            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetTheme(SuperFormTheme value) {
            if (value == null) { value = new SuperFormTheme(SuperFormTheme.DefaultBaseColor); }
            if (_superFormTheme != null) {
                _superFormTheme.Changed -= _superFormTheme_Changed;
            }
            _superFormTheme = value;
            _superFormTheme.Changed += _superFormTheme_Changed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _superFormTheme_Changed(object sender, ChangeEventArgs e) {
            e.GetPath().Push(sender);
            // Fills in the theme property name when the theme's event has none, so listeners can
            // tell which file property changed.
            if (e.Name == null) { e.Name = StringTable.GetString(578); }
            OnChanged(e);
        }




        public SecureLicense TemplateLicense {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _templateLicense; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                // The old template is unsubscribed, but it keeps its IsTemplate flag and its file
                // back-reference.
                AssertNotReadOnly();
                if (_templateLicense != value) {
                    if (_templateLicense != null) {
                        ((IChangeNotifier)_templateLicense).Changed -= TemplateLicense_Changed;
                    }
                    _templateLicense = value;
                    if (value != null) { value.IsTemplate = true; }
                    if (_templateLicense != null) {
                        // Points the license back at this file before subscribing. LoadFromXml
                        // does the same for licenses it reads.
                        _templateLicense._licenseFile = this;
                        ((IChangeNotifier)_templateLicense).Changed += TemplateLicense_Changed;
                    }
                    OnChanged(StringTable.GetString(610));
                }

            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TemplateLicense_Changed(object sender, ChangeEventArgs e) {
            e.GetPath().Push(sender);
            OnChanged(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MakeReadOnly() {
            _isReadOnly = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetAsEmbedded() {
            if (HostEnvironment.IsEnterpriseMode()) {
                _disposition |= LicenseDisposition.Embedded;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AssertNotReadOnly() {
            // Both the message and its argument come from the string table. Every guarded setter
            // and every load throws this once the file is read-only.
            if (_isReadOnly) { throw new SecureLicenseException(StringTable.GetString(644), new object[] { StringTable.GetString(680) }); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ICollection GetLicensesForComponent(string componentType) {
            ArrayList l = new ArrayList();
            foreach (SecureLicense sl in _licenses) {
                if (sl.CanLicenseComponent(componentType)) {
                    l.Add(sl);
                }
            }
            return l;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear() {
            _metaValues.Clear();
            _licenses.Clear();
            _location = null;
            _saveTo = LicenseSaveTarget.Specified;
            _releaseVersion = 0;
            _disposition = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Load(string fileName, bool tryShared) {
            if (fileName == null) { throw new ArgumentNullException(StringTable.GetString(706)); }
            if (tryShared && !fileName.StartsWith (StringTable.GetString (726))) {
                // Made absolute first, because isolated-storage names and mirror names are hashes
                // of the full path.
                fileName = Path.GetFullPath(fileName);
                if (IsfFileExists(fileName)) {
                    try {
                        this.Load (StringTable.GetString (726) + fileName);
                        return;
                    } catch {}
                }
                // A path already inside the mirror folder is not mapped to a mirror of itself.
                if (!IsSharedMirroredFile(fileName)) {
                    string sharedFile = MakeSharedName(fileName);
                    if (File.Exists(sharedFile)) {
                        try {
                            Load(sharedFile);
                            return;
                        } catch { }
                    }
                }
            }
            this.Load(fileName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Load(string fileName) {
            if (fileName == null) { throw new ArgumentNullException(StringTable.GetString(706)); }
            try {
                if (fileName.StartsWith(StringTable.GetString(726))) {
                    using (IsolatedStorageFile isf = GetIsfStore())
                    using (IsolatedStorageFileStream ism = new IsolatedStorageFileStream(IsfGetFileName(fileName.Substring(9)), FileMode.Open, FileAccess.Read, isf)) {
                        this.Load(ism);
                        // Keeps the prefixed form, so a later Save() or Delete goes back into
                        // isolated storage.
                        _location = fileName;
                        _isfLocation = null;
                        try {
                            // Reads a non-public field of the stream by its string-table name to
                            // learn the real disk path. Any reflection failure leaves _isfLocation
                            // null.
                            string p = ism.GetType().InvokeMember(StringTable.GetString(748), BindingFlags.GetField | BindingFlags.Instance | BindingFlags.NonPublic, null, ism, new object[0]) as string;
                            if (p != null) {
                                _isfLocation = p;
                            }
                        } catch { }
                    }
                } else {
                    using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                        this.Load(fs);
                    }
                    // Set only after a successful read, and made absolute so Save's
                    // case-insensitive comparison against later file names matches.
                    _location = Path.GetFullPath(fileName);
                }
            } catch (Exception ee) {
                if (ee is SecureLicenseException) {
                    throw new SecureLicenseException(StringTable.GetString(772), ee, ((SecureLicenseException)ee).Severity, new object[0]);
                } else {
                    throw new SecureLicenseException(StringTable.GetString(772), ee);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Load(Stream stream) {
            AssertNotReadOnly();
            this.Clear();
            int b = stream.ReadByte();
            XmlTextReader xr;
            if (b == 88) {
                byte[] encFileBytes = new byte[4];
                stream.Read(encFileBytes, 0, encFileBytes.Length);
                // The four-byte buffer is replaced by one sized from the header. On a
                // little-endian machine the header bytes 40 00 00 00 give a 64-byte ciphertext
                // buffer.
                encFileBytes = new byte[BitConverter.ToInt32(encFileBytes, 0)];
                stream.Read(encFileBytes, 0, encFileBytes.Length);
                using (Rijndael r = new RijndaelManaged()) {
                    r.IV = new byte[16];
                    r.Key = new byte[32];
                    Buffer.BlockCopy(KeyMaterial.FileKey, 0, r.IV, 0, r.IV.Length);
                    Buffer.BlockCopy(KeyMaterial.FileKey, r.IV.Length, r.Key, 0, r.Key.Length);
                    // TransformFinalBlock strips the padding and throws a CryptographicException
                    // if the data does not decrypt cleanly. Load(string) wraps that exception.
                    encFileBytes = r.CreateDecryptor().TransformFinalBlock(encFileBytes, 0, encFileBytes.Length);
                }
                xr = new XmlTextReader(new MemoryStream(encFileBytes, 0, encFileBytes.Length, false, false));
            } else {
                // For a stream that starts with a UTF-8 byte order mark (EF BB BF) and then '<',
                // the loop stops on '<' and the Seek backs up one byte so the reader starts at
                // '<'. This needs a seekable stream.
                while (b != 60 && b != -1) { // Skips anything before the first '<'
                    b = stream.ReadByte();
                }
                stream.Seek(-1, SeekOrigin.Current);
                xr = new XmlTextReader(stream);
            }
            // With no resolver, the reader does not fetch external DTDs or entities named in the
            // file.
            xr.XmlResolver = null;
            LoadFromXml(xr);
            // For a non-FileStream, GetFileId returns 0. So a stored nonzero id read from a
            // MemoryStream gives Cloned.
            ulong fileId = GetFileId(stream);
            if (_fileId != 0) { _locationState = (_fileId == fileId) ? LicenseLocationState.Original : LicenseLocationState.Cloned; }
            else { _locationState = LicenseLocationState.Unknown; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Save(string fileName, bool useSharedOnFail, SigningMode signing, bool markAsSystem) {
            bool isSame = false;
            if (fileName == null) {
                if (_location != null && _location.Length > 0) {
                    fileName = _location;
                    isSame = true;
                } else {
                    throw new ArgumentNullException(StringTable.GetString(706));
                }
            } else {
                // string.Compare treats a null _location as different, so the first save to a new
                // name is not "same".
                isSame = string.Compare(fileName, _location, true) == 0;
            }
            if (fileName.IndexOf('.') == -1) { fileName = Path.ChangeExtension(fileName, StringTable.GetString(826)); }

            if (fileName.StartsWith(StringTable.GetString(726))) {
                IsolatedStorageFileStream s = null;
                try {
                    string isfFileName = IsfGetFileName(fileName.Substring(9));
                    using (IsolatedStorageFile isf = GetIsfStore()) {
						// Marked saves leave the physical file ReadOnly and System, which would
						// block opening it for write again.
						if ((isSame && _isfLocation != null) && markAsSystem) {
							File.SetAttributes(_isfLocation, FileAttributes.Normal);
						}
                        isf.CreateDirectory(IsfGetDirectoryName(Path.GetDirectoryName(fileName.Substring(9))));
                        // OpenOrCreate does not truncate. The stream Save trims or overwrites any
                        // leftover bytes from a longer old file.
                        s = new IsolatedStorageFileStream(isfFileName, FileMode.OpenOrCreate, FileAccess.Write, isf);
                        this.Save(s, false, markAsSystem, signing);
                        // Cleared before the reflection lookup, so a stale path from an earlier
                        // file does not survive a failed lookup.
                        _isfLocation = null;
                        try {
                            string p = s.GetType().InvokeMember(StringTable.GetString(748), BindingFlags.GetField | BindingFlags.Instance | BindingFlags.NonPublic, null, s, new object[0]) as string;
                            if (p != null) {
                                _isfLocation = p;
                                if (markAsSystem) {
                                    File.SetAttributes(p, FileAttributes.ReadOnly | FileAttributes.System);
                                }
                            }
                        } catch (Exception wtf) {
                            ErrorReporter ex = ErrorReporter.GetCurrent();
                            if (ex != null && ex.GetProcess().DeveloperMode) {
                                ex.Log(StringTable.GetString(838), this, wtf, ErrorSeverity.Low, new object[0]);
                            }
                        }
                    }
                    _location = fileName;
                } finally {
                    if (s != null) { s.Close(); }
                }
            } else {
                try {

                    fileName = Path.GetFullPath(fileName);
					// Resets attributes left by an earlier marked save, so the FileStream below
					// can open the file for write.
					if (File.Exists(fileName)) {
						File.SetAttributes(fileName, FileAttributes.Normal);
					}
                    string dirName = Path.GetDirectoryName(fileName);
                    // Only a directory created here is passed to FileSystemHelper.Protect.
                    // Existing directories are left alone.
                    if (!Directory.Exists(dirName)) {
                        Directory.CreateDirectory(dirName);
                        FileSystemHelper.Protect(dirName);
                    }
                    using (FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write)) {
                        this.Save(fs, false, markAsSystem, signing);
                        if (markAsSystem) {
                            try {
                                FileSystemHelper.Protect(fileName);
                                // Marking happens while the stream is still open. A failure is
                                // logged in developer mode, and the save still counts as done.
                                File.SetAttributes(fileName, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System);
                            } catch (Exception commerr) {
                                ErrorReporter ex = ErrorReporter.GetCurrent();
                                if (ex != null && ex.GetProcess().DeveloperMode) {
                                    ex.Log(StringTable.GetString(838), this, commerr, ErrorSeverity.Low, new object[0]);
                                }
                            }
                        }
                    }
                    _location = Path.GetFullPath(fileName);
                } catch {
                    if (useSharedOnFail) {
                        try {

                            if (!IsSharedMirroredFile(fileName)) {
                                if (File.Exists(fileName)) {
                                    // The path is recorded as the original only if a file is
                                    // really there, so Delete(includeOriginal) has something to
                                    // follow.
                                    _originalLocation = fileName;
                                }
                                EnsureSharedMirrorFolder();
                                // Saves to the mirror name in the license folder with fallback
                                // turned off. On success the method returns, leaving _location set
                                // to the mirror path.
                                this.Save(MakeSharedName(fileName), false, signing, markAsSystem);
                                return;
                            }
                        } catch (Exception commerr) {
                            ErrorReporter ex = ErrorReporter.GetCurrent();
                            if (ex != null && ex.GetProcess().DeveloperMode) {
                                ex.Log(StringTable.GetString(838), this, commerr, ErrorSeverity.Low, new object[0]);
                            }
                        }
                        // Reached when the mirror save threw or the path is already a mirror. The
                        // last resort is isolated storage under the same path.
                        if (fileName != null && fileName.Length > 0 && !fileName.StartsWith(StringTable.GetString(726))) {
                            if (File.Exists(fileName)) {
                                _originalLocation = fileName;
                            }
                        }
                        // With the prefix added, the recursive call takes the isolated-storage
                        // branch. If it fails there, the exception propagates, because that branch
                        // has no fallback.
                        this.Save(StringTable.GetString(726) + fileName, false, signing, markAsSystem);
                    } else {
                        throw;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void Save(string fileName, bool useSharedOnFail, SigningMode signing) {
            Save(fileName, useSharedOnFail, signing, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save(Stream stream, bool dontEncrypt) {
            // Public stream save: the file id is not refreshed and the default signing mode is
            // used.
            Save(stream, dontEncrypt, false, default(SigningMode));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Save(Stream stream, bool dontEncrypt, bool updateFileId, SigningMode signing) {
            if (updateFileId) {
                _fileId = GetFileId(stream);
            }
            string licString = this.ToXmlString(signing);

            if (dontEncrypt) {
                StreamWriter sw = new StreamWriter(stream, new UTF8Encoding(false));
                sw.Write(licString);
                sw.Flush();
                // If the old content was 1500 bytes and the new XML is 1200, SetLength(1200) trims
                // it. If the stream cannot change length, 300 zero bytes overwrite the tail
                // instead.
                if (stream.Length - stream.Position > 0) {
                    try {
                        stream.SetLength(stream.Position);
                    } catch {
                        byte[] zfill = new byte[stream.Length - stream.Position];
                        stream.Write(zfill, 0, zfill.Length);
                        // Closing the writer also closes the underlying stream, which flushes the
                        // zero fill.
                        sw.Close(); // Have to hack a flush here
                    }
                }
            } else {
                // Layout: the marker byte, the four-byte ciphertext length, then the ciphertext.
                // This matches the order that Load(Stream) reads.
                stream.WriteByte(88); //X for encrypted
                byte[] licBytes = Encoding.UTF8.GetBytes(licString);
                byte[] encFileBytes;
                using (Rijndael r = new RijndaelManaged()) {
                    r.IV = new byte[16];
                    r.Key = new byte[32];
                    Buffer.BlockCopy(KeyMaterial.FileKey, 0, r.IV, 0, r.IV.Length);
                    Buffer.BlockCopy(KeyMaterial.FileKey, r.IV.Length, r.Key, 0, r.Key.Length);
                    // With RijndaelManaged's default 128-bit blocks and PKCS7 padding, the
                    // ciphertext is the next multiple of 16 above the plaintext length. So 1000
                    // bytes becomes 1008, and 1008 becomes 1024.
                    encFileBytes = r.CreateEncryptor().TransformFinalBlock(licBytes, 0, licBytes.Length);
                }
                // Only the local copy of the plaintext bytes is cleared. The licString copy is
                // untouched.
                Array.Clear(licBytes, 0, licBytes.Length); // Just for cleanup
                byte[] encFileSize = BitConverter.GetBytes(encFileBytes.Length);
                stream.Write(encFileSize, 0, encFileSize.Length);
                stream.Write(encFileBytes, 0, encFileBytes.Length);
                if (stream.Length - stream.Position > 0) {
                    try {
                        stream.SetLength(stream.Position);
                    } catch {
                        byte[] zfill = new byte[stream.Length - stream.Position];
                        // Leftover bytes are overwritten with random data. Load reads only as many
                        // bytes as the header length gives, so the tail is ignored.
                        new Random().NextBytes(zfill);
                        stream.Write(zfill, 0, zfill.Length);
                    }
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save(Stream stream) {
            this.Save(stream, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ulong GetFileId(Stream stream) {
            try {
                FileStream fs = stream as FileStream;
                if (fs != null) {
                    for (int pass = 0; pass < 2; pass++) {
                        if (pass == 1) {
                            long origPos = stream.Position;
                            // The shortfall to 1024 bytes. For a 300-byte writable file, 724
                            // random bytes are appended before the retry, and a file of 1024 bytes
                            // or more is not padded.
                            long num = 1024 - stream.Length;
                            if (num > 0 && stream.CanWrite) {
                                byte[] zfill = new byte[num];
                                new Random().NextBytes(zfill);
                                fs.Seek(0, SeekOrigin.End);
                                fs.Write(zfill, 0, zfill.Length);
                                // Restores the original position, so the caller's read or write
                                // continues where it left off.
                                fs.Seek(origPos, SeekOrigin.Begin);
                            }
                        }
                        // Flushes before the query, so buffered bytes are already part of the file
                        // on disk.
                        fs.Flush();
                        byte[] ioStatus = new byte[16];
                        byte[] startingVcn = new byte[8];
                        // 16 ulongs make a 128-byte output buffer, which is why the size argument
                        // is the length times 8.
                        ulong[] idArray = new ulong[16];
                        uint n = 0;
                        IntPtr handle = IntPtr.Zero;
                        IsolatedStorageFileStream s = fs as IsolatedStorageFileStream;
                        if (s != null) {
                            // For isolated storage, the handle comes from the inner FileStream
                            // held in a non-public field found by its string-table name. If no
                            // handle is found, n stays 0 and the still-zero idArray[3] is
                            // returned.
                            FieldInfo fStrm = s.GetType().GetField(StringTable.GetString(886), BindingFlags.GetField | BindingFlags.Instance | BindingFlags.NonPublic);
                            if (fStrm != null) {
                                FileStream oStrm = fStrm.GetValue(s) as FileStream;
                                if (oStrm != null) {
                                    handle = oStrm.Handle;
                                }
                            }
                        } else {
                            handle = fs.Handle;
                        }
                        if (handle != IntPtr.Zero) {
                            n = NativeFileInterop.FileSystemControl(handle, IntPtr.Zero,
                                IntPtr.Zero,
                                IntPtr.Zero,
                                                      ioStatus, // I/O status block
                                                      0x90073, // FSCTL_GET_RETRIEVAL_POINTERS
                                                      startingVcn, // inputBuffer
                                                      (uint)startingVcn.Length, // inputBufferSize
                                                      idArray, // outputBuffer
                                                      (uint)(idArray.Length * 8)); // outputBufferSize
                        }
                        // Any other nonzero status returns 0 at once. If both passes return
                        // 0xC0000011, the loop ends and 0 is returned.
                        if (n != 0xC0000011) {
                            if (n == 0) {
                                return idArray[3];
                            } else {
                                return 0;
                            }
                        }
                    }
                }
            } catch { }
            return 0;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save(string fileName) {
            this.Save(fileName, false, default(SigningMode));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save() {
            this.Save((string)null);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save(bool useSharedOnFail) {
            this.Save((string)null, useSharedOnFail, default(SigningMode));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(bool includeOriginal, bool removeSerialNumbers) {
            string fileName = _location;
            if (fileName == null) { return; }
            if (fileName.StartsWith(StringTable.GetString(726))) {
                // When the physical path is known, attributes are reset and the file is deleted on
                // disk. Otherwise the store deletes it by its hashed name.
                if (_isfLocation != null && File.Exists(_isfLocation)) {
                    FileSystemHelper.Protect(_isfLocation);
                    File.SetAttributes(_isfLocation, FileAttributes.Normal);
                    File.Delete(_isfLocation);
                } else {
                    string fn = IsfGetFileName(fileName.Substring(9));
                    using (IsolatedStorageFile isf = GetIsfStore()) {
                        isf.DeleteFile(fn);
                    }
                }
            } else {
                if (File.Exists(fileName)) {
                    FileSystemHelper.Protect(fileName);
                    File.SetAttributes(fileName, FileAttributes.Normal);
                }
                // File.Delete does not throw for a missing file, so a location whose file is
                // already gone still completes.
                File.Delete(fileName);
            }
            if (removeSerialNumbers) {
                foreach (SecureLicense lic in _licenses) {
                    lic.ClearSerialNumbersAndActivationData(false);
                }
            }
            if (includeOriginal && _originalLocation != null) {
                try {
                    LicenseFile origFile = new LicenseFile(_originalLocation, true);
                    if (origFile != null) {
                        origFile.Delete(true, removeSerialNumbers);
                    }
                } catch (Exception) {
                    throw;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ToXmlString() {
            // The public overload uses EnsureValid signing.
            return ToXmlString(SigningMode.EnsureValid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string ToXmlString(SigningMode signing) {
            using (MemoryStream ms = new MemoryStream(1024)) {
                XmlTextWriter w = new XmlTextWriter(ms, new UTF8Encoding(false));
                w.WriteStartDocument();
                w.Indentation = 1;
                w.IndentChar = '\t';
                w.Formatting = Formatting.Indented;
                w.WriteStartElement(StringTable.GetString(288));
                // Assigning here means every later serialization reuses the same id, rather than
                // generating a new one each time.
                if (_id == null) { _id = Guid.NewGuid().ToString(StringTable.GetString(898)); }
                w.WriteAttributeString(StringTable.GetString(904), _id);

                if (_saveTo != LicenseSaveTarget.Specified) { w.WriteAttributeString(StringTable.GetString(912), ((int)_saveTo).ToString()); }
                if (_releaseVersion != 0) { w.WriteAttributeString(StringTable.GetString(928), _releaseVersion.ToString()); }
                if (!_autoIncrementReleaseVersion) { w.WriteAttributeString(StringTable.GetString(946), StringTable.GetString(1004)); }
                // Encoded with the same ByteEncoder arguments that LoadFromXml passes to
                // FromBase64 when reading the attribute back.
                if (_fileId != 0) { w.WriteAttributeString(StringTable.GetString(1018), ByteEncoder.ToBase64(BitConverter.GetBytes(_fileId), null, 9, 0, 8, true)); }
                if (_originalLocation != null) { w.WriteAttributeString(StringTable.GetString(1034), _originalLocation); }
                if (_suggestedSaveLocation != null) { w.WriteAttributeString(StringTable.GetString(1070), _suggestedSaveLocation); }
                foreach (SecureLicense l in _licenses) {
                    if (!l.WriteToXml(w, default(SigningMode), null)) {
                        // A license that reports a write failure aborts the whole serialization,
                        // and the exception carries that license.
                        throw new SecureLicenseException(StringTable.GetString(1116), null, ErrorSeverity.Normal, new object[] { l });
                    }
                }

                _metaValues.WriteToXml(w, StringTable.GetString(308));
                _editorState.WriteToXml(w, StringTable.GetString(1172));
                if (_superFormTheme != null) {
                    _superFormTheme.WriteToXml(w, signing);
                }
                _resources.WriteToXml(w, signing);
                if (_templateLicense != null) {
                    w.WriteStartElement(StringTable.GetString(1198));
                    _templateLicense.WriteToXml(w, default(SigningMode), null);
                    w.WriteEndElement();

                }
                // Closing the writer flushes everything into the MemoryStream. ToArray still works
                // after the stream is closed.
                w.Close ();
                return Encoding.UTF8.GetString (ms.ToArray ());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FromXmlString(string xml) {
            XmlTextReader r = new XmlTextReader(xml, XmlNodeType.Element, null);
            r.XmlResolver = null;
            this.LoadFromXml(r);
            r.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadFromXml(XmlReader reader) {
            AssertNotReadOnly();
            _licenses.Clear();
            _metaValues.Clear();
            _resources.Clear();
            if (_superFormTheme != null) {
                _superFormTheme.Changed -= _superFormTheme_Changed;
                _superFormTheme = null;
            }
            reader.MoveToContent();
            // Empty input stops after clearing, with no error.
            if (reader.EOF) { return; }
            if (reader.Name == StringTable.GetString(288)) {
                _id = reader.GetAttribute(StringTable.GetString(904));
                if (_id == null) { _id = Guid.NewGuid().ToString(StringTable.GetString(898)); }
                string attr = reader.GetAttribute(StringTable.GetString(912));
                if (attr != null) {
                    _saveTo = (LicenseSaveTarget)FileSystemHelper.ParseInt(attr);
                } else {
                    _saveTo = LicenseSaveTarget.Specified;
                }
                attr = reader.GetAttribute(StringTable.GetString(1018));
                if (attr != null) {
                    _fileId = BitConverter.ToUInt64(ByteEncoder.FromBase64(attr, null, 9), 0);
                } else {
                    _fileId = 0;
                }
                attr = reader.GetAttribute(StringTable.GetString(928));
                if (attr != null) {
                    _releaseVersion = FileSystemHelper.ParseInt(attr);
                } else {
                    _releaseVersion = 0;
                }
                // Only the exact string-table value turns auto-increment off. A missing or
                // different attribute gives true.
                _autoIncrementReleaseVersion = (reader.GetAttribute(StringTable.GetString(946)) != StringTable.GetString(1004));
                _originalLocation = reader.GetAttribute(StringTable.GetString(1034));
                _suggestedSaveLocation = reader.GetAttribute(StringTable.GetString(1070));

                // Moves past the root's start tag, so the loop sees the child elements.
                reader.Read();
                while (!reader.EOF) {
                    reader.MoveToContent();
                    if (reader.IsStartElement()) {
                        string elementName = reader.Name;
                        if (elementName == StringTable.GetString(1218)) {
                            SecureLicense license = new SecureLicense();
                            license._licenseFile = this;
                            license.ReadFromXml(reader, null);
                            // Added after ReadFromXml, so the collection's Changed event and the
                            // bubbler see the fully read license.
                            _licenses.Add(license);
                        } else if (elementName == StringTable.GetString(308)) {
                            _metaValues.ReadFromXml(reader);
                        } else if (elementName == StringTable.GetString(1172)) {
                            _editorState.ReadFromXml(reader);
                        } else if (elementName == StringTable.GetString(266)) {
                            _resources.ReadFromXml(reader);
                        } else if (elementName == StringTable.GetString(1236)) {
                            SuperFormTheme st = new SuperFormTheme();
                            st.ReadFromXml(reader);
                            // A theme is kept only when ShouldSerialize reports content. Otherwise
                            // it stays null, and the getter later builds a default one.
                            if (st.ShouldSerialize()) {
                                _superFormTheme = st;
                                _superFormTheme.Changed += _superFormTheme_Changed;
                            }
                        } else if (elementName == StringTable.GetString(1198)) {
                            // Steps inside the template wrapper. If the next node is not a license
                            // start tag, continue resumes the loop from that node.
                            reader.Read();
                            if (!reader.IsStartElement(StringTable.GetString(1218))) {
                                continue;
                            }
                            SecureLicense license = new SecureLicense();
                            license._licenseFile = this;
                            license.ReadFromXml(reader, new byte[32]);
                            // Assigned through the property, so the license is flagged as a
                            // template, pointed at this file, hooked for changes and reported.
                            TemplateLicense = license;
                        } else {
                            reader.Skip();
                        }
                    } else {
                        // The first non-element content node, normally the root's end tag, is
                        // consumed and ends the loop.
                        reader.Read();
                        break;
                    }
                }
            } else if (reader.Name == StringTable.GetString(1218)) {
                // The root is a single license, so the file's own attributes keep whatever they
                // held before.
                SecureLicense license = new SecureLicense();
                license.ReadFromXml(reader, null);
                _licenses.Add(license);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteToResponse(string fileName, bool direct) {
            if (!HttpContext.Current.Response.BufferOutput) { throw new SecureLicenseException(StringTable.GetString(1250)); }
            HttpContext.Current.Response.Clear();
            if (HttpContext.Current.Request.Browser.Browser.IndexOf(StringTable.GetString(1302)) > -1) {
                HttpContext.Current.Response.ContentType = StringTable.GetString(1314);
            } else {
                HttpContext.Current.Response.ContentType = StringTable.GetString(1364);
            }
            if (!direct) {
                HttpContext.Current.Response.AppendHeader(StringTable.GetString(1416), string.Format(CultureInfo.InvariantCulture, StringTable.GetString(1458), fileName));
            }
            // Serializes with EnsureValid signing through the parameterless ToXmlString.
            HttpContext.Current.Response.Write(this.ToXmlString());
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteToResponse(string fileName) {
            WriteToResponse(fileName, false);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteToResponse() {
            // Falls back to a string-table default name when the file has no location. Otherwise
            // it uses only the file-name part of Location.
            WriteToResponse(Location == null || Location.Length == 0 ? StringTable.GetString(1512) : System.IO.Path.GetFileName(Location), false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SaveOnValid(ErrorReporter context, bool asSystem) {
            lock (LicenseManager.SyncRoot()){
            foreach (SecureLicense l in _licenses) {
                context.AddLicense(l);
            }
            if ((_saveTo & LicenseSaveTarget.Ephemeral) != 0) {
                string loc = _suggestedSaveLocation;
                // Inside this branch loc is null, so the ternary uses _location. For example,
                // data/app.lic becomes the license folder plus "app", and the next line then adds
                // the default extension.
                if (loc == null) { loc = Path.Combine(PathProvider.GetLicenseFolder(), Path.GetFileNameWithoutExtension(loc == null ? _location : loc)); }
                loc = Path.ChangeExtension(loc, StringTable.GetString(826));
                if (_originalLocation == null) {
                    _originalLocation = _location;
                }
                Save(loc, true, default(SigningMode), asSystem && !FileSystemHelper.IsWebRequest);
            } else {
                // With a null _location, Save throws ArgumentNullException before any fallback is
                // tried.
                Save(_location, true, default(SigningMode), asSystem && !FileSystemHelper.IsWebRequest);
            }
            _locationState = LicenseLocationState.Original;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string IsfGetDirectoryName(string path) {
            return ByteEncoder.HashString(Path.GetFullPath(path)).ToString(StringTable.GetString(1538), CultureInfo.InvariantCulture);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string IsfGetFileName(string path) {
            if (path == null || path.Length == 0) { return ByteEncoder.HashString("").ToString(StringTable.GetString(1538), CultureInfo.InvariantCulture); }
            return ByteEncoder.HashString(Path.GetFullPath(path.ToLower(CultureInfo.InvariantCulture))).ToString(StringTable.GetString(1538), CultureInfo.InvariantCulture);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsfFileExists(string path) {
            try {
                if (!IsfDirectoryExists(Path.GetDirectoryName(path))) { return false; }
                using (IsolatedStorageFile isf = GetIsfStore()) {
                    return isf.GetFileNames(IsfGetFileName(path)).Length > 0;
                }
            } catch { }
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsfDirectoryExists(string path) {
            try {
                using (IsolatedStorageFile isf = GetIsfStore()) {
                    return isf.GetDirectoryNames(IsfGetDirectoryName(path)).Length > 0;
                }
            } catch { }
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static IsolatedStorageFile GetIsfStore() {
            try {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForAssembly();
                isf.GetDirectoryNames(StringTable.GetString(1544));
                return isf;
            } catch { }
            return IsolatedStorageFile.GetUserStoreForDomain();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string MakeSharedName(string path) {
            string fileName = Path.GetFileNameWithoutExtension(path);
            return Path.Combine(PathProvider.GetLicenseFolder(), string.Format(StringTable.GetString(1560), fileName, path.ToLower().GetHashCode()));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsSharedMirroredFile(string path) {
            string parentDir = Path.Combine(PathProvider.GetLicenseFolder(), StringTable.GetString(1604));
            return string.Compare(path, 0, parentDir, 0, parentDir.Length, true) == 0;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void EnsureSharedMirrorFolder() {
            string parentDir = Path.Combine(PathProvider.GetLicenseFolder(), StringTable.GetString(1604));
            if (!Directory.Exists(parentDir)) {
                Directory.CreateDirectory(parentDir);
            }
        }

        #region ICloneable Members

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Clone() {
            LicenseFile newLicFile = new LicenseFile();
            newLicFile._disposition = this._disposition;
            newLicFile._location = this._location;
            newLicFile._saveTo = this._saveTo;
            foreach (DictionaryEntry val in this._metaValues) {
                newLicFile._metaValues.Add(val.Key as string, val.Value as string);
            }

            foreach (SecureLicense lic in this._licenses) {
                SecureLicense newLic = new SecureLicense();
                newLic.FromXmlString(lic.ToXmlString());
                newLicFile.Licenses.Add(newLic);
            }

            return newLicFile;
        }

        #endregion
    }
}
