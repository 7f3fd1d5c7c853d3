using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3 {
    internal class ListChangeEventArgs : EventArgs {
        private object _item;
        private CollectionChangeAction _action;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ListChangeEventArgs(object item, CollectionChangeAction action) {
            _item = item;
            _action = action;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetItem() {
            return _item;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CollectionChangeAction GetAction() {
            return _action;
        }
    }
}
