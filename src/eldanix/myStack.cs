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
				// Enumeration starts at the top, so the bottom is the last item. On an empty
				// stack, Current throws InvalidOperationException.
				for (int i = 0; i < this.Count; i++)
					en.MoveNext();
				return en.Current;
			}
		}

		public bool empty {
			get { return this.Count == 0; }
		}
	}
}
