/*
 * Declares the attributes that the host reads while it discovers and orders extensions. A minimal
 * version on an assembly or type above the product version causes it to be skipped, and
 * DisableExtension skips a type. InitPriority sets the creation order, with ties broken by type
 * name. NotDisableable keeps an extension active even when it is listed as disabled. ButtonGroup
 * subclasses give each extension's buttons a group number: the toolbar is sorted by group, and a
 * separator starts each new group.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using eldanix;

namespace SmartHelp3
{
	//----------------------------------------------------
	// General attributes
	//----------------------------------------------------

	/// <summary>Beta</summary>
	[ComVisible(false), AttributeUsage(AttributeTargets.Class)]
	public class BetaAttribute : Attribute
	{
		public readonly double checksum;
		public BetaAttribute(double expire_ticks) { checksum = expire_ticks; }
	}
	/// <summary>Release</summary>
	[ComVisible(false), AttributeUsage(AttributeTargets.Class)]
	public sealed class ReleaseAttribute : BetaAttribute
	{
		public ReleaseAttribute() : base(5.20074935989805e-019) {}
	}
	/// <summary>MinimalSmartHelpVersionSupported</summary>
	[ComVisible(false), AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
	public sealed class MinimalSmartHelpVersionSupportedAttribute : Attribute
	{
		/// <summary>
		/// Compared with the product version parsed as a float; a larger value causes the type or
		/// assembly to be skipped.
		/// </summary>
		public readonly float ver;
		public MinimalSmartHelpVersionSupportedAttribute(float ver) { this.ver = ver; }
	}
	/// <summary>DisableExtension</summary>
	[ComVisible(false), AttributeUsage(AttributeTargets.Class)]
	public sealed class DisableExtensionAttribute : Attribute
	{
		public DisableExtensionAttribute() {}
	}
	/// <summary>InitPriority</summary>
	[ComVisible(false), AttributeUsage(AttributeTargets.Class)]
	public sealed class InitPriorityAttribute : Attribute, IComparable
	{
		/// <summary>
		/// Relative priorities shift the anchor's priority by relative_delta, so several steps fit
		/// between these levels.
		/// </summary>
		public const int FIRST=-1048576;
		public const int LAST=1048576;
		public const int LOW=-16384;
		public const int HIGH=16384;
		public const int TYPICAL=0;

		private const int relative_delta = 128;
		public readonly int priority;

		[ComVisible(false)] public enum RELATIVE { BEFORE, AFTER }

		public InitPriorityAttribute(int priority) { this.priority = priority; }
		public InitPriorityAttribute(RELATIVE relative, Type type) {
			// Only extension types can anchor a relative priority; any other type, or a name that
			// resolves to none, raises ArgumentException.
			if(type == null || !type.IsSubclassOf(typeof(SmartHelpExtension)))
				throw new ArgumentException("SmartHelpExtension expected.", "type");
			// The anchor's priority comes from GetMe, which gives 0 when the anchor has no
			// attribute. With an anchor of TYPICAL (0), BEFORE yields -128 and AFTER yields 128.
			priority = GetMe(type).priority + (relative == RELATIVE.BEFORE ? -relative_delta : relative_delta);
		}
		/// <summary>
		/// Type.GetType resolves a name without an assembly only in the calling assembly and the
		/// core library; an unresolved name is passed on as null.
		/// </summary>
		public InitPriorityAttribute(RELATIVE relative, string type) : this(relative, Type.GetType(type)) {}
		public static readonly InitPriorityAttribute @default = new InitPriorityAttribute(TYPICAL);

		public static InitPriorityAttribute GetMe(Type type)
		{
			InitPriorityAttribute ipa = Attribute.GetCustomAttribute(type, typeof(InitPriorityAttribute)) as InitPriorityAttribute;
			if(ipa == null)
				ipa = InitPriorityAttribute.@default;
			return ipa;
		}
		public int CompareTo(object obj)
		{
			// A plain difference of the priorities: a positive result sorts this attribute after
			// obj. For example, 0 against -128 gives 128.
			return priority - ((InitPriorityAttribute)obj).priority;
		}
	}
	/// <summary>NotDisableable</summary>
	[ComVisible(false), AttributeUsage(AttributeTargets.Class)]
	public sealed class NotDisableableAttribute : Attribute
	{
		public NotDisableableAttribute() {}
	}

	//----------------------------------------------------
	// Button group
	//----------------------------------------------------

	/// <summary>ButtonGroup base</summary>
	[ComVisible(false)]
	public class ButtonGroup : Attribute
	{
		public readonly int group;
		/// <summary>
		/// Front group numbers are handed out from 2 upward and back group numbers from 129. These
		/// static counters are shared by all subclasses.
		/// </summary>
		protected static volatile int next_group_front = 2;
		protected static volatile int next_group_back = 2 + 127;
		protected ButtonGroup(int group) { this.group = group; }
	}
	/// <summary>NewFrontButtonGroup attribute</summary>
	[ComVisible(false), AttributeUsage(AttributeTargets.Class)]
	public sealed class NewFrontButtonGroupAttribute : ButtonGroup
	{
		private static readonly Hashtable groups = new Hashtable();

		/// <summary>
		/// The group number is resolved each time the attribute is instantiated, that is, when it
		/// is read through reflection. Numbers therefore follow the order in which each id is first
		/// read.
		/// </summary>
		public NewFrontButtonGroupAttribute(string id) : base(GetGroup(id)) { }

		private static int GetGroup(string id)
		{
			object ret;
			if(!myHashtable.Get(groups, id, out ret))
			{
				// Each new id takes the next front number once and keeps it, so types that share
				// an id share a group. For example, "a" gets 2, "b" gets 3, and "a" again gets 2.
				ret = next_group_front++;
				groups[id] = ret;
			}
			return (int)ret;
		}
	}
}
