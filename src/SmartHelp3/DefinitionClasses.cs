/*
 * Declares the attributes that mark fields and classes for registry mapping. MapTargetAttribute
 * adds nothing to SaveInRegistryAttribute, so a marked field is stored and restored under the base
 * class's path and value-name rules. MapTargetNoSaveAttribute (fields) and
 * CreateImmediatelyAttribute (classes) carry no data.
 */
using eldanix;

namespace SmartHelp3
{
	/// <summary>
	/// <para>Target mapping attribute.</para>
	/// </summary>
	[System.AttributeUsage(System.AttributeTargets.Field)]
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public sealed class MapTargetAttribute : SaveInRegistryAttribute
	{
		/// <summary>
		/// Each constructor forwards unchanged to the matching base constructor, so the hive
		/// default, path completeness and field-name fallback for the value name are exactly the
		/// base class's.
		/// </summary>
		public MapTargetAttribute(Microsoft.Win32.RegistryHive hive, string path, string value_name) : base(hive, path, value_name)
		{
		}
		public MapTargetAttribute(string path, string value_name) : base(path, value_name)
		{
		}
		public MapTargetAttribute(string value_name) : base(value_name)
		{
		}
		public MapTargetAttribute() : base()
		{
		}
	}
	
	[System.AttributeUsage(System.AttributeTargets.Field)]
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public sealed class MapTargetNoSaveAttribute : System.Attribute
	{
		public MapTargetNoSaveAttribute()
		{
		}
	}
	
	[System.AttributeUsage(System.AttributeTargets.Class)]
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public sealed class CreateImmediatelyAttribute : System.Attribute
	{
		public CreateImmediatelyAttribute()
		{
		}
	}
}
