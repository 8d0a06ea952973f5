/*
 * Marks an extension class with the HTML guide that the features gallery lists for it.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartHelp3
{
	[ComVisible(false), AttributeUsage(AttributeTargets.Class)]
	public sealed class GuideAttribute: Attribute
	{
		public readonly string html;

		public GuideAttribute(string html)
		{
			this.html = html;
		}
	}
}
