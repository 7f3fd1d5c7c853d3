using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;

namespace DeployLX.Licensing.v3 {
    /// <summary>
    /// The look of a license file's forms, set by one base color.
    /// </summary>
    internal class SuperFormTheme {
        public static readonly Color DefaultBaseColor = Color.SteelBlue;
        private Color _baseColor;

        public event ChangeEventHandler Changed;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SuperFormTheme() : this(DefaultBaseColor) {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SuperFormTheme(Color baseColor) {
            _baseColor = baseColor;
        }

        public Color BaseColor {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _baseColor; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                if (_baseColor.ToArgb() != value.ToArgb()) {
                    _baseColor = value;
                    if (Changed != null) { Changed(this, new ChangeEventArgs("BaseColor", this)); }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ShouldSerialize() {
            return _baseColor.ToArgb() != DefaultBaseColor.ToArgb();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteToXml(XmlWriter writer, SigningMode signing) {
            writer.WriteStartElement(StringTable.GetString(1236));
            writer.WriteAttributeString("BaseColor", _baseColor.ToArgb().ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the element that WriteToXml writes, through its end tag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadFromXml(XmlReader reader) {
            string baseColor = reader.GetAttribute("BaseColor");
            if (baseColor != null) { _baseColor = Color.FromArgb(FileSystemHelper.ParseInt(baseColor)); }
            reader.Skip();
        }
    }
}
