/*
 * Holds two to five loosely typed values in public fields, each larger tuple extending the smaller
 * one by one field and inheriting its ordering.
 */
using System;
using System.Runtime.InteropServices;

namespace eldanix {
	[ComVisibleAttribute(false)]
	public class Tuple2 : IComparable {
		public Object first;
		public Object second;

		public Tuple2() {
			this.first = null;
			this.second = null;
		}

		public Tuple2(Object first, Object second) {
			this.first = first;
			this.second = second;
		}

		public int CompareTo(Object obj) {
			// Orders only by first; second and any later fields are ignored, so tuples that differ
			// only there compare as 0. Throws InvalidCastException if obj is not a Tuple2 or first
			// is not IComparable.
			return ((IComparable)this.first).CompareTo(((Tuple2)obj).first);
		}
	}

	[ComVisibleAttribute(false)]
	public class Tuple3 : Tuple2 {
		public Object third;

		public Tuple3() : base() {
			this.third = null;
		}

		public Tuple3(Object first, Object second, Object third) : base(first, second) {
			this.third = third;
		}
	}

	[ComVisibleAttribute(false)]
	public class Tuple4 : Tuple3 {
		public Object fourth;

		public Tuple4() : base() {
			this.fourth = null;
		}

		public Tuple4(Object first, Object second, Object third, Object fourth) : base(first, second, third) {
			this.fourth = fourth;
		}
	}

	[ComVisibleAttribute(false)]
	public class Tuple5 : Tuple4 {
		public Object fifth;

		public Tuple5() : base() {
			this.fifth = null;
		}

		public Tuple5(Object first, Object second, Object third, Object fourth, Object fifth) : base(first, second, third, fourth) {
			this.fifth = fifth;
		}
	}
}
