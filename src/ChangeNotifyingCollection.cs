using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3 {
    /// <summary>
    /// A collection that reports each item added or removed, and on Clear each item it held.
    /// </summary>
    internal abstract class ChangeNotifyingCollection : CollectionBase {
        public event ListChangedHandler Changed;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnChanged(object item, CollectionChangeAction action) {
            if (Changed != null) {
                Changed(this, new ListChangeEventArgs(item, action));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnInsertComplete(int index, object value) {
            OnChanged(value, CollectionChangeAction.Add);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRemoveComplete(int index, object value) {
            OnChanged(value, CollectionChangeAction.Remove);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnClear() {
            foreach (object item in InnerList) {
                OnChanged(item, CollectionChangeAction.Remove);
            }
        }
    }
}
