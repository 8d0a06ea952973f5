/*
 * Class-level attributes that describe a supported language by display name, a managed flag, a
 * curly-brace flag and optional GUID strings. Each sealed subclass fixes these values in its
 * constructor. ToString reports the attribute's type name, not its stored name.
 */
using System;

namespace SmartHelp3
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true), System.Runtime.InteropServices.ComVisible(false)]
	public class SupportedLanguageAttribute : Attribute
	{
		/// <summary>
		/// Because this constructor is internal, only this assembly can derive new language
		/// attributes. The params array is stored as given; callers passing no GUIDs get an empty
		/// array, not null.
		/// </summary>
		internal SupportedLanguageAttribute(string name, bool managed, bool curly_braces, params string[] guids)
		{
			this.name = name;
			this.managed = managed;
			this.curly_braces = curly_braces;
			this.guids = guids;
		}

		public readonly string name;
		public readonly bool managed;
		public readonly bool curly_braces;
		public readonly string[] guids;

		public override string ToString()
		{
			string name = GetType().Name;
			// The local name shadows the field, so this uses the class name: "CSAttribute", 11
			// characters, minus the 9-character suffix gives "CS", not "CSharp".
			if (name.EndsWith("Attribute"))
				name = name.Substring(0, name.Length - 9);
			return name;
		}
	}

	[AttributeUsage(AttributeTargets.Class), System.Runtime.InteropServices.ComVisible(false)]
	public sealed class CPPAttribute : SupportedLanguageAttribute
	{
		public CPPAttribute()
			: base("C/C++", false, true, "{B5E9BD32-6D3E-4B5D-925E-8A43B79820B4}")
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class), System.Runtime.InteropServices.ComVisible(false)]
	public sealed class MCPPAttribute : SupportedLanguageAttribute
	{
		/// <summary>
		/// Shares the "C/C++" name with CPPAttribute; only the managed flag and the GUID tell the
		/// two apart.
		/// </summary>
		public MCPPAttribute()
			: base("C/C++", true, true, "{B5E9BD36-6D3E-4B5D-925E-8A43B79820B4}")
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class), System.Runtime.InteropServices.ComVisible(false)]
	public sealed class CSAttribute : SupportedLanguageAttribute
	{
		public CSAttribute()
			: base("CSharp", true, true, "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class), System.Runtime.InteropServices.ComVisible(false)]
	public sealed class VBAttribute : SupportedLanguageAttribute
	{
		public VBAttribute()
			: base("Basic", true, false, "{B5E9BD33-6D3E-4B5D-925E-8A43B79820B4}")
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class), System.Runtime.InteropServices.ComVisible(false)]
	public sealed class PlainTextAttribute : SupportedLanguageAttribute
	{
		/// <summary>
		/// No GUIDs are passed here, so guids is empty; HTMLAttribute below does the same.
		/// </summary>
		public PlainTextAttribute()
			: base("PlainText", false, false)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class), System.Runtime.InteropServices.ComVisible(false)]
	public sealed class HTMLAttribute : SupportedLanguageAttribute
	{
		public HTMLAttribute()
			: base("HTML/XML", false, false)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class), System.Runtime.InteropServices.ComVisible(false)]
	public sealed class JavaAttribute : SupportedLanguageAttribute
	{
		public JavaAttribute()
			: base("Visual JSharp", true, true, "{E6FDF8BF-F3D1-11D4-8576-0002A516ECE8}")
		{
		}
	}
}
