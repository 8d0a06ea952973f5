using System;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;
using System.Collections;
using Microsoft.Win32;
using System.Reflection;
using System.Threading;

namespace eldanix {
	#region Storing Policy: Attributes
	[ComVisibleAttribute(false), AttributeUsage(AttributeTargets.Class)]
	public sealed class StoreLikeStructAttribute : System.Attribute {
		public StoreLikeStructAttribute() {
		}
	}

	[ComVisibleAttribute(false), AttributeUsage(AttributeTargets.Field)]
	public sealed class DontStoreAttribute : System.Attribute {
		public DontStoreAttribute() {
		}
	}

	[ComVisibleAttribute(false), AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public sealed class RegistryPathAttribute : System.Attribute {
		/// <summary>
		/// INCOMPLETE builds on the declaring type or the default root. SUCK_TARGET_NAME ends the
		/// path with the type's name. APPEND_NAMESPACES inserts the namespace after the hive of a
		/// full path, or after the default root for top-level types.
		/// </summary>
		[FlagsAttribute]
		enum Type { INCOMPLETE=1, SUCK_TARGET_NAME=2, APPEND_NAMESPACES=4 }

		readonly Type type;
		readonly RegistryHive hive;
		readonly String path;

		/// <summary>Initializes the type's storing path into full path</summary>
		public RegistryPathAttribute(RegistryHive hive, String path) {
			this.hive = hive;
			this.path = path;
			this.type = 0;
		}

		/// <summary>Initializes the type's storing path with the name of the type</summary>
		public RegistryPathAttribute(RegistryHive hive)	{
			this.hive = hive;
			this.type = Type.INCOMPLETE | Type.SUCK_TARGET_NAME | Type.APPEND_NAMESPACES;
		}

		/// <summary>Initializes the type's storing path with the relative path from the declaring type</summary>
		public RegistryPathAttribute(String path) {
			this.path = path;
			this.type = Type.INCOMPLETE;
		}

		/// <summary>
		/// Used for types without the attribute. Top-level type A.B.Opts maps to
		/// CurrentUser\Software\Utilities\RegistryStore\A\B\Opts.
		/// </summary>
		private static readonly RegistryPathAttribute default_attribute = new RegistryPathAttribute();
		private RegistryPathAttribute() : this(RegistryHive.CurrentUser) {
		}

		/// <summary>Initializes the type's storing path into full path</summary>
		public RegistryPathAttribute(RegistryHive hive, Boolean append_namespaces) {
			this.hive = hive;
			this.type = Type.SUCK_TARGET_NAME;
			if (append_namespaces)
				this.type |= Type.APPEND_NAMESPACES;	
		}

		/// <summary>Initializes the type's storing path with namespace-based path from the declaring type</summary>
		public RegistryPathAttribute(Boolean append_namespaces) {
			this.type = Type.INCOMPLETE | Type.SUCK_TARGET_NAME;
			if (append_namespaces)
				this.type |= Type.APPEND_NAMESPACES;
		}

		//
		// retrieving paths strings of the specified type
		//
		private static readonly Hashtable cache = new Hashtable();

		/// <summary>
		/// The returned array is the cached one, so callers must not modify it.
		/// </summary>
		internal static String[] FormPathStrings(System.Type type) {
			RegistryPathAttribute attr = Attribute.GetCustomAttribute(type, typeof(RegistryPathAttribute)) as RegistryPathAttribute;
			if (attr == null)
				attr = default_attribute;
			return attr._FormPathStrings(type);
		}

		internal String[] _FormPathStrings(System.Type type) {
			Object str_arr_obj;
			if (myHashtable.Get(cache, type.FullName, out str_arr_obj))
				return (String[])str_arr_obj;

			String[] str_arr;
			if ((this.type & Type.INCOMPLETE) != 0) {
				System.Type dec_type;
				dec_type = type.DeclaringType;
				if (dec_type != null) { // if incomplete, form declaring type's path and append the name to it
					// Cloned because the appends below would otherwise alter the declaring type's
					// cached array.
					str_arr = FormPathStrings(dec_type).Clone() as String[];
				}
				else {
					str_arr = new String[] { hive.ToString() + @"\Software\Utilities\RegistryStore" };
					// append the namespace information if requested
					if ((this.type & Type.APPEND_NAMESPACES) != 0 && type.Namespace != null && type.Namespace != "")
						str_arr[0] += @"\" + type.Namespace.Replace('.', '\\');
				}
			}
			else { // if not, form path and append to it
				str_arr = new String[] { hive.ToString() };
				if ((this.type & Type.APPEND_NAMESPACES) != 0 && type.Namespace != null && type.Namespace != "")
					str_arr[0] += @"\" + type.Namespace.Replace('.', '\\');
			}

			string real_path = (this.type & Type.SUCK_TARGET_NAME) != 0 ? type.Name : path;
			// if retry attributes exist
			Attribute[] retries = Attribute.GetCustomAttributes(type, typeof(RegistryPathRetryAttribute));
			// Only the first inherited path stays as the root; each retry attribute adds its own
			// full path after it.
			if (retries.Length != 0) {
				String root = str_arr[0];
				str_arr = new String[retries.Length + 1];
				str_arr[0] = root;
				for(int i = 0 ; i < retries.Length ; i++)
					str_arr[i + 1] = (retries[i] as RegistryPathRetryAttribute).FormPathString();
			}
			// Every path, retries included, ends with the same final segment.
			for(int i = 0 ; i < str_arr.Length ; i++)
				str_arr[i] += @"\" + real_path;
			// Keyed by full name; the paths are computed once per type.
			lock (cache) cache[type.FullName] = str_arr;
			return str_arr;
		}
	}

	/// <summary>
	/// Each instance adds one fallback path, e.g. CurrentUser and "Software\Old" give
	/// "CurrentUser\Software\Old" before the final segment is appended.
	/// </summary>
	[ComVisibleAttribute(false), AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple=true)]
	public sealed class RegistryPathRetryAttribute : System.Attribute {
		readonly RegistryHive hive;
		readonly String full_path;

		public RegistryPathRetryAttribute(RegistryHive hive, String full_path) {
			this.hive = hive;
			this.full_path = full_path;
		}

		public RegistryPathRetryAttribute(String full_path) {
			this.hive = RegistryHive.CurrentUser;
			this.full_path = full_path;
		}

		internal String FormPathString() {
			return hive.ToString() + @"\" + full_path;
		}
	}
	#endregion

	#region Restoring & Storing Classes
	[ComVisibleAttribute(false)]
	public sealed class RegistryStore {
		private RegistryStore() {
		}

		static readonly Hashtable cache = new Hashtable();

		/// <summary>
		/// Builds and caches, once per type, the bound SaveInRegistryAttribute of each marked
		/// field. Private fields declared in base classes are not returned by this reflection call.
		/// </summary>
		private static ArrayList GetFields(Type type) {
			Object arr_obj;
			if (myHashtable.Get(cache, type, out arr_obj))
				return (ArrayList)arr_obj;

			ArrayList arr = new ArrayList();
			foreach (FieldInfo info in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)) {
				SaveInRegistryAttribute attr = Attribute.GetCustomAttribute(info, typeof(SaveInRegistryAttribute)) as SaveInRegistryAttribute;
				if (attr != null) {
					attr.BindField(info);
					arr.Add(attr);
				}
			}
			lock (cache) cache[type] = arr;
			return arr;
		}

		public static bool throw_on_restore_fail = false;
		public static bool throw_on_store_fail = false;

		public static void Store(Object obj) {
			if (obj == null)
				throw new ArgumentNullException("obj");

			Type type = obj.GetType();

			// To prevent racing condition
			using(Mutex mutex = new Mutex(false, "eldanix.RegistryStore$" + type.FullName)) {
				try {
					mutex.WaitOne();

					ArrayList arr = GetFields(type);
					if (arr.Count == 0) // contains no field
						return;
					String[] target_paths = RegistryPathAttribute.FormPathStrings(type);
					if (target_paths.Length == 0)
						return;
					foreach (SaveInRegistryAttribute attr in arr)
						attr.Store(obj, target_paths[0]);
				}
				finally {
					mutex.ReleaseMutex();
				}
			}
		}

		public static void Restore(Object obj) {
			Type type = obj.GetType();

			// To prevent racing condition
			using(Mutex mutex = new Mutex(false, "eldanix.RegistryStore$" + type.FullName)) {
				try {
					mutex.WaitOne();

					ArrayList arr = GetFields(type);
					if (arr.Count == 0) // contains no field
						return;

					String[] target_paths = RegistryPathAttribute.FormPathStrings(type);
					if (target_paths.Length == 0)
						return;
					foreach (SaveInRegistryAttribute attr in arr)
						attr.Restore(obj, target_paths);
				}
				finally {
					mutex.ReleaseMutex();
				}
			}
		}
	}
	#endregion
}
