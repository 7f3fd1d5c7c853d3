using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3 {
    internal class ChangeEventArgs : EventArgs {
        private string _name;
        private object _source;
        private object _item;
        private CollectionChangeAction _action;
        private Stack _path = new Stack();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ChangeEventArgs(string name, object source) {
            _name = name;
            _source = source;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ChangeEventArgs(string name, object source, object item, CollectionChangeAction action) : this(name, source) {
            _item = item;
            _action = action;
        }

        public string Name {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _name; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _name = value; }
        }

        public object Source {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _source; }
        }

        public object Item {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _item; }
        }

        public CollectionChangeAction Action {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _action; }
        }

        /// <summary>
        /// The objects the change passed through, the last one on top.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stack GetPath() {
            return _path;
        }
    }
}
