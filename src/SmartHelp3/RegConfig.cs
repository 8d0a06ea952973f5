using System;

using Microsoft.Win32;

namespace SmartHelp3 {
	/// <summary>
	/// RegConfig is registry saving/loading class.
	/// </summary>
	internal struct RegConfig {

		/// <summary>
		/// Registry key
		/// </summary>
		public static RegistryKey reg = Registry.CurrentUser.CreateSubKey( @"Software\Utilities\SmartHelp3" );

		#region Favourites

		/// <summary>
		/// Gets an item of the favourites list.
		/// </summary>
		/// <param name="i">The index (from 0).</param>
		/// <returns>The item value.</returns>
		public static string GetItem( int i ) { return GetValue( FormatItemName( i ), "" ); }

		/// <summary>
		/// Gets the number of items in the favourites list.
		/// </summary>
		/// <returns>The item count.</returns>
		public static int GetCount() { return GetValue( "FAV_Item_Count", 0 ); }

		/// <summary>
		/// Sets an item of the favourites list.
		/// </summary>
		/// <param name="i">The index to set.</param>
		/// <param name="val">The item value to set</param>
		public static void SetItem( int i, string val ) { SetValue( FormatItemName( i ), val ); }
		/// <summary>
		/// Sets the number of items in the favourites list.
		/// </summary>
		/// <param name="count">The new item count.</param>
		public static void SetCount( int count ) { SetValue("FAV_Item_Count", count); }

		/// <summary>
		/// Deletes an item in the favourites list.
		/// </summary>
		/// <param name="i">The index of the item to delete.</param>
		public static void DeleteItem( int i ) { DeleteValue( FormatItemName( i ) ); }

		/// <summary>
		/// Formats the item i into its full name used as name in the registry.
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		private static string FormatItemName( int i ) {
			// Names are "FAV_Item_0", "FAV_Item_1", …; the count is kept separately under
			// FAV_Item_Count.
			if ( i < 0 )
				throw new ArgumentException(  "Item index negative.", "i" );
			return "FAV_Item_" + i;
		}
		#endregion




		#region Basic Methods

		/// <summary>
		/// Sets the value in registry.
		/// </summary>
		/// <param name="name">Name of the value</param>
		/// <param name="val">Value to set</param>
		public static void SetValue( string name, int val ) {
			System.Diagnostics.Trace.WriteLine( "RegConfig.SetValue: name = " + name + ", val = " + val );
			reg.SetValue( name, val );
		}

		/// <summary>
		/// Sets the value in registry.
		/// </summary>
		/// <param name="name">Name of the value</param>
		/// <param name="val">Value to set</param>
		public static void SetValue( string name, string val ) {
			System.Diagnostics.Trace.WriteLine( "RegConfig.SetValue/2: name = " + name + ", val = " + val );
			reg.SetValue( name, val );
		}

		/// <summary>
		/// Gets the value
		/// </summary>
		/// <param name="name">Name of the value</param>
		public static int GetValue( string name, int default_value ) {
			// The cast throws if the stored value is not a DWORD.
			int result = (int) reg.GetValue( name, default_value );
			System.Diagnostics.Trace.WriteLine( "RegConfig.GetValue: name = " + name
				+ ", val = " + result + ", default = " + default_value );
			return result;
		}

		/// <summary>
		/// Gets the value
		/// </summary>
		/// <param name="name">Name of the value</param>
		public static string GetValue( string name, string default_value ) {
			// A stored value that is not a string comes back as null, not as the default.
			string result = reg.GetValue( name, default_value ) as string;
			System.Diagnostics.Trace.WriteLine( "RegConfig.GetValue/2: name = " + name
				+ ", val = " + result + ", default = " + default_value );
			return result;
		}

		/// <summary>
		/// Deletes the subkey of the registry.
		/// </summary>
		/// <param name="name">Name of the subkey.</param>
		/// <returns>True if deleted, false else (key not found)</returns>
		public static bool DeleteSubKey( string name ) {
			System.Diagnostics.Trace.WriteLine( "RegConfig.DeleteSubKey: name = " + name );
			// throwOnMissing is true, so a missing key lands in the catch and returns false.
			try { reg.DeleteSubKey( name, true ); return true; }
			catch { System.Diagnostics.Trace.WriteLine( "Failed." ); return false;    }
		}


		/// <summary>
		/// Deletes the value of the registry.
		/// </summary>
		/// <param name="name">Name of the value.</param>
		/// <returns>True if deleted, false else (value not found)</returns>
		public static bool DeleteValue( string name ) {
			System.Diagnostics.Trace.WriteLine( "RegConfig.DeleteValue: name = " + name );
			try { reg.DeleteValue( name, true ); return true; }
			catch { System.Diagnostics.Trace.WriteLine( "Failed." ); return false; }
		}

		/// <summary>
		/// Deletes the key and any child subkeys recruisevly.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static void RecurseDeleteSubKey( string name ) {
			System.Diagnostics.Trace.WriteLine( "RegConfig.RecurseDeleteSubKey: name = " + name );
			// Throws if the key is missing; the exception is not caught here.
			reg.DeleteSubKeyTree( name );
		}
		#endregion
	}
}
