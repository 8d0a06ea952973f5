using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace eldanix {
	[ComVisibleAttribute(false)]
	public class myStack : Stack {
		public myStack() : base() {
		}

		public myStack(ICollection col) : base(col) {
		}

		public myStack(int i) : base(i) {
		}

		// accessors
		public Object top {
			// Peek throws InvalidOperationException on an empty stack.
			get { return this.Peek(); }
		}

		public Object bottom {
			get {
				IEnumerator en = this.GetEnumerator();
				en.MoveNext();
				// On an empty stack, Current throws InvalidOperationException.
				return en.Current;
			}
		}

		public bool empty {
			get { return this.Count == 0; }
		}
	}
}
