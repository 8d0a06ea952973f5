/*
 * Class-level attributes that put a type in a numbered button group by passing a number to the
 * ButtonGroup base. The three parameterless attributes use fixed numbers, while
 * NewBackButtonGroupAttribute turns a string id into a number.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SmartHelp3
{
	[AttributeUsage(AttributeTargets.Class), ComVisible(false)]
	public sealed class NewBackButtonGroupAttribute : ButtonGroup
	{
		public NewBackButtonGroupAttribute(string id)
			: base(GetGroup(id))
		{
		}

		private static int GetGroup(string id)
		{
			object group;
			// The first request for an id takes the current next_group_back and increments it.
			// Later requests for the same id reuse the stored number, so equal ids share one group
			// across every use of this attribute.
			if (!eldanix.myHashtable.Get(groups, id, out group))
				{
					group = next_group_back++;
					groups[id] = group;
				}
			return (int) group;
		}
			
		private static readonly Hashtable groups = new Hashtable();
	}

	[AttributeUsage(AttributeTargets.Class), ComVisible(false)]
	public sealed class OnOffButtonGroupAttribute : ButtonGroup
	{
		public OnOffButtonGroupAttribute()
			: base(128)
		{
		}

		public static readonly OnOffButtonGroupAttribute @default = new OnOffButtonGroupAttribute();
	}

	[AttributeUsage(AttributeTargets.Class), ComVisible(false)]
	public sealed class FirstButtonGroupAttribute : ButtonGroup
	{
		public FirstButtonGroupAttribute()
			: base(0)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class), ComVisible(false)]
	public sealed class SecondButtonGroupAttribute : ButtonGroup
	{
		public SecondButtonGroupAttribute()
			: base(1)
		{
		}
	}
}
