/*
 * A special extension that adds one command, SHOptions, which opens the options dialog; it also
 * loads and saves each extension's settings through RegistryStore. When it is told an extension
 * was added, enabled or not, it restores that extension's settings and posts OptionsRestore. When
 * an extension is disconnecting, it posts OptionsStoreBefore, stores the settings, then posts
 * OptionsStoreAfter. Any extension marked with SkipRegistryStoreAttribute gets the notifications
 * but no restore or store. Its own settings appear on a SmartHelpPage.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using EnvDTE;


using SmartHelp3;
using eldanix;

namespace SmartHelp3.SpecialExtensions.OptionsExtension
{
	[FirstButtonGroup()]
	[ComVisible(false)]
	[Guide("...Options.html")]
	[InitPriority(-1048576)]
	[NotDisableable()]
	[Done()]
	public sealed class Options : SmartHelpSpecialExtension
	{
		private Options()
		{
		}

		protected internal override SHCommand[]	GetCommands()
		{
			return new SHCommand[]
			{
				new SHCommand("SHOptions", "...Options.bmp",
					"SmartHelp's Options",
					"SmartHelp options")
			};
		}

		protected internal override void OnExecuteCommand(SHCommand command, object param_in, ref object param_out)
		{
			// Shown modally and disposed by the using block when the dialog closes.
			using(OptionsDialog dlg = new OptionsDialog(this))
			{
				dlg.ShowDialog();
			}
			Globals.options = null;
		}

		protected override object OnUserNotify(string name, SmartHelpExtension source, object param)
		{
			switch(name)
			{
			// Settings are restored before OptionsRestore is posted, so the extension sees the
			// loaded values; the SkipRegistryStore attribute opts an extension out. A disabled
			// extension is restored too: its page shows its settings, and enabling it later must
			// not store its defaults over them when it disconnects.
			case "ExtensionAdded":
			case "ExtensionAddedDisabled":
				{
					// For these two notifications param is a Tuple2 whose second item is the
					// extension. Any other param would make the cast fail with a
					// NullReferenceException.
					SmartHelpExtension	ext = (SmartHelpExtension)(param as Tuple2).second;
					if(System.Attribute.GetCustomAttribute(ext.GetType(), typeof(SkipRegistryStoreAttribute)) == null)
					{
						RegistryStore.Restore(ext);
					}
					ext.PostUserNotify("OptionsRestore");
				}
				break;
			case "ExtensionDisconnecting":
				{
					// Here param is the extension itself, not a Tuple2.
					SmartHelpExtension	ext = (SmartHelpExtension)param;
					ext.PostUserNotify("OptionsStoreBefore");
					if(System.Attribute.GetCustomAttribute(ext.GetType(), typeof(SkipRegistryStoreAttribute)) == null)
					{
						RegistryStore.Store(ext);
					}
					ext.PostUserNotify("OptionsStoreAfter");
				}
				break;
			}
			return null;
		}

		protected internal override SmartHelp3.Options[] GetOptions()
		{
			return new SmartHelp3.Options[]
			{
				new SmartHelpPage(this)
			};
		}
	}
}

namespace SmartHelp3
{
	[AttributeUsage(AttributeTargets.Class)]
	[ComVisible(false)]
	public sealed class OptionsIconAttribute : Attribute
	{
		/// <summary>
		/// Resource path of the icon for an options page, as used on KeyBinderPage.
		/// </summary>
		public readonly string		icon;
		public OptionsIconAttribute(string icon)
		{
			this.icon	= icon;
		}
	}

	/// <summary>
	/// A marker attribute; Options.OnUserNotify checks it before each restore and store.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	[ComVisible(false)]
	public sealed class SkipRegistryStoreAttribute : Attribute
	{
	}
}
