using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;

namespace DeployLX.Licensing.v3 {
    /// <summary>
    /// One license of a license file: the component types it licenses, its serial number and activation data.
    /// </summary>
    internal class SecureLicense : IChangeNotifier, IDisposable {
        internal LicenseFile _licenseFile;
        private ChangeEventHandler _changed;
        private bool _isTemplate;
        private StringCollection _components = new StringCollection();
        private string _serialNumber;
        private string _activationData;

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
        private void OnChanged(string property) {
            if (_changed != null) {
                _changed(this, new ChangeEventArgs(property, this));
            }
        }

        public bool IsTemplate {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _isTemplate; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                if (_isTemplate != value) {
                    _isTemplate = value;
                    OnChanged("IsTemplate");
                }
            }
        }

        /// <summary>
        /// The component types this license licenses.
        /// </summary>
        public StringCollection Components {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _components; }
        }

        public string SerialNumber {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _serialNumber; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _serialNumber = value; }
        }

        public string ActivationData {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _activationData; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _activationData = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanLicenseComponent(string componentType) {
            return _components.Contains(componentType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearSerialNumbersAndActivationData(bool reserved) {
            _serialNumber = null;
            _activationData = null;
            OnChanged("SerialNumber");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WriteToXml(XmlWriter writer, SigningMode signing, byte[] key) {
            writer.WriteStartElement(StringTable.GetString(1218));
            if (_serialNumber != null) { writer.WriteAttributeString("SerialNumber", _serialNumber); }
            if (_activationData != null) { writer.WriteAttributeString("ActivationData", _activationData); }
            foreach (string component in _components) {
                writer.WriteElementString("Component", component);
            }
            writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Reads the element that WriteToXml writes, through its end tag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadFromXml(XmlReader reader, byte[] key) {
            _serialNumber = reader.GetAttribute("SerialNumber");
            _activationData = reader.GetAttribute("ActivationData");
            _components.Clear();
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if (isEmpty) { return; }
            while (reader.MoveToContent() == XmlNodeType.Element) {
                _components.Add(reader.ReadElementString());
            }
            reader.ReadEndElement();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ToXmlString() {
            StringWriter sw = new StringWriter();
            using (XmlTextWriter writer = new XmlTextWriter(sw)) {
                WriteToXml(writer, SigningMode.EnsureValid, null);
            }
            return sw.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FromXmlString(string xml) {
            using (XmlTextReader reader = new XmlTextReader(xml, XmlNodeType.Element, null)) {
                reader.XmlResolver = null;
                reader.MoveToContent();
                ReadFromXml(reader, null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose() {
            _licenseFile = null;
        }
    }
}
