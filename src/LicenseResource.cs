using System;
using System.Runtime.CompilerServices;
using System.Xml;

namespace DeployLX.Licensing.v3 {
    /// <summary>
    /// A named piece of data that a license file carries.
    /// </summary>
    internal class LicenseResource : IChangeNotifier {
        private ChangeEventHandler _changed;
        private string _name;
        private byte[] _data;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseResource() {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseResource(string name, byte[] data) {
            _name = name;
            _data = data;
        }

        public event ChangeEventHandler Changed {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { _changed += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { _changed -= value; }
        }

        public string Name {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _name; }
        }

        public byte[] Data {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _data; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                _data = value;
                if (_changed != null) { _changed(this, new ChangeEventArgs("Data", this)); }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void WriteToXml(XmlWriter writer) {
            writer.WriteStartElement("Resource");
            writer.WriteAttributeString("Name", _name);
            writer.WriteString(_data == null ? "" : ByteEncoder.ToBase64(_data, null, 9, 0, _data.Length, true));
            writer.WriteEndElement();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ReadFromXml(XmlReader reader) {
            _name = reader.GetAttribute("Name");
            _data = ByteEncoder.FromBase64(reader.ReadElementString(), null, 9);
        }
    }
}
