/*
 * Gives a set view over a MultiSet held in parent. Queries, enumeration, conversion and changes go
 * to the parent's unique-item members (CountUnique, GetUniqueEnumerator, RemoveAll,
 * ToArrayUnique). The set operators wrap the MultiSet returned by Union, IntersectionUnique or
 * DifferenceUnique in a new Set.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace eldanix {
	// Set
	// simple and easy-to-use set class
	//
	// non-indexed item retrieval - so slow (use of foreach)
	[ComVisibleAttribute(false)]
	public class Set {
		MultiSet parent = null;

		public Set() :
				base() {
			this.parent = new MultiSet();
		}

		public Set(IHashCodeProvider hcp, IComparer comp) :
				base() {
			this.parent = new MultiSet(hcp, comp);
		}


		public Set(ICollection col) :
				base() {
			this.parent = new MultiSet(col);
		}

		public Set(ICollection col, IHashCodeProvider hcp, IComparer comp) :
				base() {
			this.parent = new MultiSet(col, hcp, comp);
		}

		public Set(MultiSet col) :
				base() {
			this.parent = new MultiSet(col);
		}

		// accessors
		public int Count { get { return this.parent.CountUnique; } }

		// query
		public virtual bool Contains(Object obj) {
			return this.parent.Contains(obj);
		}

		// required not by IEnumerable, but various DLL output (ex. WinForms)
		public void CopyTo(Array array, int index) {
			this.parent.CopyToUnique(array, index);
		}

		public override bool Equals(Object obj) {
			Set col = obj as Set;
			if (col == null || this.Count != col.Count)
				return false;
			// Walks both sets in step: each item of this set must Equals the other's current item,
			// and the final MoveNext must be false so the other has nothing left; equal Counts are
			// checked first.
			IEnumerator enr = col.GetEnumerator();
			enr.MoveNext();
			foreach (Object item in this) {
				if (!item.Equals(enr.Current))
					return false;
				enr.MoveNext();
			}
			return !enr.MoveNext();
		}

		public override int GetHashCode() {
			// XOR of the items' hash codes, so the result does not depend on enumeration order; an
			// empty set gives 0.
			int code = 0;
			foreach (Object value in this)
				code ^= value.GetHashCode();
			return code;
		}

		public IEnumerator GetEnumerator() {
			return this.parent.GetUniqueEnumerator();
		}

		// modifiers
		public virtual void Add(Object obj) {
			this.parent.Add(obj);
		}

		public virtual void AddRange(ICollection col) {
			// Adds one item at a time through the virtual Add, so a subclass that overrides Add
			// also sees every item of the range.
			foreach (Object obj in col)
				this.Add(obj);
		}

		public virtual bool Remove(Object obj) {
			return this.parent.RemoveAll(obj);
		}

		// converters
		public virtual Object[] ToArray() {
			return this.parent.ToArrayUnique();
		}

		public virtual Array ToArray(Type type) {
			return this.parent.ToArrayUnique(type);
		}

		public override String ToString() {
			return this.parent.ToStringUnique();
		}

		// static methods to let it behave like mathematical set
		public static Set operator |(Set left, Set right) {	return left.Union(right); }
		public static Set operator &(Set left, Set right) { return left.Intersection(right); }
		public static Set operator -(Set left, Set right) { return left.Difference(right); }

		public Set Union(Set right) {
			// The union of the two parents is wrapped through the Set(MultiSet) constructor, which
			// passes it to new MultiSet(col).
			return new Set(this.parent.Union(right.parent));
		}
		public Set Intersection(Set right) {
			return new Set(this.parent.IntersectionUnique(right.parent));
		}
		public Set Difference(Set right) {
			return new Set(this.parent.DifferenceUnique(right.parent));
		}
	}
}
