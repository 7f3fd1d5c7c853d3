using System.Runtime.CompilerServices;
using System.Xml;

namespace DeployLX.Licensing.v3 {
    internal class LicenseResourceCollection : ChangeNotifyingCollection {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Add(LicenseResource resource) {
            return List.Add(resource);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteToXml(XmlWriter writer, SigningMode signing) {
            writer.WriteStartElement(StringTable.GetString(266));
            foreach (LicenseResource resource in InnerList) {
                resource.WriteToXml(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the element that WriteToXml writes, through its end tag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadFromXml(XmlReader reader) {
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if (isEmpty) { return; }
            while (reader.MoveToContent() == XmlNodeType.Element) {
                LicenseResource resource = new LicenseResource();
                resource.ReadFromXml(reader);
                Add(resource);
            }
            reader.ReadEndElement();
        }
    }
}
