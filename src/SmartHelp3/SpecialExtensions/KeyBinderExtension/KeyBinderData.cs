/*
 * Plain data carriers that describe key bindings before they are shown: one KeyBindExtensionData
 * per extension holds its list of KeyBindData, each naming a command with its default hotkey and
 * description. KeyBindGroup fills in KeyBindData.control with the row it creates. The nested
 * comparers let Array.Sort order extensions by name and commands by command string.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace SmartHelp3.SpecialExtensions.KeyBinderExtension
{
	internal sealed class KeyBindExtensionData
	{
		public SmartHelpExtension			ext;
		public bool							initially_enabled;
		public string						extension;
		public KeyBindData[]				keybinds;

		public KeyBindExtensionData(SmartHelpExtension ext, bool initially_enabled, string extension, KeyBindData[] keybinds)
		{
			this.ext				= ext;
			this.initially_enabled	= initially_enabled;
			this.extension			= extension;
			this.keybinds			= keybinds;
		}

		[System.Runtime.InteropServices.ComVisible(false)]
		public sealed class Comparer : IComparer
		{
			/// <summary>
			/// Casts both arguments, so an object of any other type throws InvalidCastException.
			/// The names are compared with String.CompareTo, which is culture-sensitive.
			/// </summary>
			public int Compare(object _x, object _y)
			{
				KeyBindExtensionData	x = (KeyBindExtensionData)_x;
				KeyBindExtensionData	y = (KeyBindExtensionData)_y;
				return x.ext.Name.CompareTo(y.ext.Name);
			}
		}
	}

	internal sealed class KeyBindData
	{
		public bool							initially_enabled;
		public string						command;
		public string						default_hotkey;
		public string						description;
		/// <summary>
		/// Null until KeyBindGroup assigns the KeyBind row made for this binding.
		/// </summary>
		public	Control						control;

		public KeyBindData(bool initially_enabled, string command, string default_hotkey, string description)
		{
			this.initially_enabled	= initially_enabled;
			this.command			= command;
			this.default_hotkey		= default_hotkey;
			this.description		= description;
		}

		[System.Runtime.InteropServices.ComVisible(false)]
		public sealed class Comparer : IComparer
		{
			/// <summary>
			/// Orders by the full command string, prefix included; a null command in x throws.
			/// </summary>
			public int Compare(object _x, object _y)
			{
				KeyBindData	x = (KeyBindData)_x;
				KeyBindData	y = (KeyBindData)_y;
				return x.command.CompareTo(y.command);
			}
		}
	}
}
