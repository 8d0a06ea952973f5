/*
 * Extends Hashtable with construction from a flat argument list of alternating keys and values,
 * optional type checks on each pair, and static lookup helpers that work on any IDictionary. Every
 * constructor sizes the table for initializers.Length / 2 pairs and passes the list to Add, and
 * the hash-provider constructors without a load factor use 1.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace eldanix {
	[ComVisibleAttribute(false)]
	public class myHashtable : Hashtable {
		public myHashtable(params Object[] initializers) : base(initializers.Length / 2)
		{
			this.Add(initializers);
		}

		public myHashtable(IHashCodeProvider hcp, IComparer comparer, params Object[] initializers) : 
				base(initializers.Length / 2, 1, hcp, comparer) {
			this.Add(initializers);
		}

		public myHashtable(float load_factor, IHashCodeProvider hcp, IComparer comparer, params Object[] initializers) : 
				base(initializers.Length / 2, load_factor, hcp, comparer) {
			this.Add(initializers);
		}

		public myHashtable(Type key_type, Type value_type, params Object[] initializers) : base(initializers.Length / 2) {
			this.Add(key_type, value_type, initializers);
		}

		public myHashtable(float load_factor, Type key_type, Type value_type, params Object[] initializers) :
				base(initializers.Length / 2, load_factor) {
			this.Add(key_type, value_type, initializers);
		}

		public myHashtable(IHashCodeProvider hcp, IComparer comparer, Type key_type, Type value_type, params Object[] initializers) : 
				base(initializers.Length / 2, 1, hcp, comparer) {
			this.Add(key_type, value_type, initializers);
		}

		public myHashtable(float load_factor, IHashCodeProvider hcp, IComparer comparer, Type key_type, Type value_type, params Object[] initializers) : 
				base(initializers.Length / 2, load_factor, hcp, comparer) {
			this.Add(key_type, value_type, initializers);
		}

		public void Add(params Object[] inits) {
			this.Add(typeof(Object), typeof(Object), inits);
		}
		
		public void Add(Type key_type, Type value_type, params Object[] inits) {
			// The check runs before any insertion, so an odd list adds nothing; for example five
			// initializers throw while four give two pairs.
			if (Utils.IsOdd(inits.Length)) {
				throw new ArgumentException("Number of initializers has to be even.", "initializers");
			}

			for (int i = 0; i < inits.Length; i += 2) {
				// Null keys and values pass the type check, but a null key then fails in the
				// Hashtable indexer. The message counts pairs from 0, so i = 4 reports the 2th
				// pair.
				if (inits[i] != null && !key_type.IsInstanceOfType(inits[i])) {
					throw new ArgumentException(i / 2 + "th pair's key type-check failed.");
				}
				if (inits[i + 1] != null && !value_type.IsInstanceOfType(inits[i + 1])) {
					throw new ArgumentException(i / 2 + "th pair's value type-check failed.");
				}

				// Indexer assignment, not Add, so a repeated key keeps the later value instead of
				// throwing.
				this[inits[i]] = inits[i + 1];
			}
		}

		// re-insert all entries
		public void Rehash() {
			Rehash(this);
		}

		public bool Get(Object key, out Object value) {
			return Get(this, key, out value);
		}

		public bool GetTransparent(Object key, ref Object value) {
			return GetTransparent(this, key, ref value);
		}

		// static members
		public static void Rehash(IDictionary col) {
			if (col == null) {
				throw new ArgumentNullException("col");
			}

			// Entries are copied out before Clear so they can be re-added, which rebuilds the
			// buckets.
			ListDictionary tmp = new ListDictionary();

			DictionaryEntry pair;
			for (IDictionaryEnumerator e = col.GetEnumerator() ; e.MoveNext() ; ) {
				pair = (DictionaryEntry)e.Current;
				tmp.Add(pair.Key, pair.Value);
			}
			col.Clear();
			for (IDictionaryEnumerator e = tmp.GetEnumerator() ; e.MoveNext() ; ) {
				pair = (DictionaryEntry)e.Current;
				col.Add(pair.Key, pair.Value);
			}
		}

		public static bool Get(IDictionary col, Object key, out Object value) {
			value = null;
			return GetTransparent(col, key, ref value);
		}

		public static bool GetTransparent(IDictionary col, Object key, ref Object value) {
			// On a miss, value is left as it was passed, so a caller's default survives; Get
			// resets it to null first.
			if (col.Contains(key)) {
				value = col[key];
				return true;
			}
			return false;
		}
	}
}
