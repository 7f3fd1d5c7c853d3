using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;

namespace DeployLX.Licensing.v3 {
    /// <summary>
    /// Free name/value pairs, reported on every add, remove, set and clear.
    /// </summary>
    internal class LicenseValuesDictionary : DictionaryBase {
        public event ListChangedHandler Changed;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnChanged(object item, CollectionChangeAction action) {
            if (Changed != null) {
                Changed(this, new ListChangeEventArgs(item, action));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(string name, string value) {
            Dictionary.Add(name, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnInsertComplete(object key, object value) {
            OnChanged(new DictionaryEntry(key, value), CollectionChangeAction.Add);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRemoveComplete(object key, object value) {
            OnChanged(new DictionaryEntry(key, value), CollectionChangeAction.Remove);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnSetComplete(object key, object oldValue, object newValue) {
            OnChanged(new DictionaryEntry(key, newValue), CollectionChangeAction.Refresh);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnClearComplete() {
            OnChanged(null, CollectionChangeAction.Refresh);
        }

        /// <summary>
        /// Writes the element with one child per value, in the order of their names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteToXml(XmlWriter writer, string elementName) {
            writer.WriteStartElement(elementName);
            ArrayList names = new ArrayList(InnerHashtable.Keys);
            names.Sort(StringComparer.Ordinal);
            foreach (string name in names) {
                writer.WriteStartElement("Value");
                writer.WriteAttributeString("Name", name);
                writer.WriteString((string)InnerHashtable[name]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Replaces the values with those of the element that WriteToXml writes, reading through its end tag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadFromXml(XmlReader reader) {
            Clear();
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if (isEmpty) { return; }
            while (reader.MoveToContent() == XmlNodeType.Element) {
                string name = reader.GetAttribute("Name");
                Add(name, reader.ReadElementString());
            }
            reader.ReadEndElement();
        }
    }
}
