using System.Collections;
using EnvDTE;
using eldanix;
using Microsoft.Win32;

namespace SmartHelp3.SpecialExtensions.KeyBinderExtension
{
	/// <summary>
	///   A Special Extension used to allow to view and change all the current
	/// key bindings in the Editor. This is an extension, so it is accessible
	/// from the Extensions tab in the Options dialog box.
	/// </summary>
	[Guide("...KeyBinder.html")]
	[System.Runtime.InteropServices.ComVisible(false)]
	[Done]
	[NotDisableable] // this could create problems to the troubleshooter; the programmer would not be able to change anything
	public sealed class KeyBinder : SmartHelpSpecialExtension {
		/// <summary>
		///   Message used by the KeyBinder to query other extensions for both
		/// their key bindings and properties concerning the key bindings, such
		/// as their description.
		/// </summary>
		public const string MSG_GET_KEYBINDINGS = "KeyBinder$GetKeyBindings";

		internal const string MAPPING_SCHEME_PROBLEM = "You won't be able to bind SmartHelp's commands to hotkeys since the current keyboard mapping scheme is set to default. If you'd like to resolve this, select 'Options...' from the Tools menu, go to the 'Keyboard' page and select an another scheme from the uppermost combo, or create a new scheme by clicking on the 'Save As...' button.";

		/// <summary>
		/// Set whenever a new page is made so the slow scan of all extensions runs once per page,
		/// on its first selection.
		/// </summary>
		bool setup_page = false;

		public KeyBinder() {}

		protected internal override Options[] GetOptions() {
			setup_page = true;
			return new Options[] {new KeyBinderPage(this)};
		}

		protected override object OnUserNotify(string name, SmartHelpExtension source, object param) {
			switch (name) {
				case "OptionsPageBeforeSelected":
					if (setup_page && param is KeyBinderPage) {
						using (WaitingCursor wc = new WaitingCursor()) {
							setup_page = false;
							// Both extension lists stay locked while every extension is queried.
							lock (Globals.extensions) lock (Globals.inactive_extensions) {
								ArrayList key_bind_groups = new ArrayList();
								ArrayList key_binds = new ArrayList();
								foreach (SmartHelpExtension ext in Globals.all_extensions) {
									ExtensionKeys extension_keys = ext.PostUserNotify(MSG_GET_KEYBINDINGS, this) as ExtensionKeys;
									if (extension_keys != null && extension_keys.bindings != null) {
										// One list is reused for each extension; ToArray copies it
										// before the next Clear.
										key_binds.Clear();
										foreach (KeyBindings i in extension_keys.bindings) key_binds.Add(new KeyBindData(i.initially_enabled, i.command, i.key, i.description));
										// Extensions that return no keys get no group on the page.
										if (key_binds.Count > 0) key_bind_groups.Add(new KeyBindExtensionData(ext, extension_keys.initially_enabled, ext.Name, key_binds.ToArray(typeof(KeyBindData)) as KeyBindData[]));
									}
								}
								((KeyBinderPage) param).Init(key_bind_groups.ToArray(typeof(KeyBindExtensionData)) as KeyBindExtensionData[]);
							}
						}
					}
					break;
				case "MsgTroubleshooter_GetProblems":
					// Returning the text reports it as a problem; null means none.
					if (!IsCustomKeyboardMappingScheme()) return MAPPING_SCHEME_PROBLEM;
					break;
			}
			return null;
		}

		/// <summary>
		/// A KeyboardScheme value under the editor's registry root means a scheme other than the
		/// default is selected.
		/// </summary>
		internal static bool IsCustomKeyboardMappingScheme() {
			using (RegistryKey i = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(((_DTE) Globals.app).RegistryRoot))
				return i.GetValue("KeyboardScheme", null) != null;
		}
	}
}
