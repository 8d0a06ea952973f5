using System.Windows.Forms;

namespace SmartHelp3 {
	/// <summary>
	///   Class used by an extension to advertise what its commands are and
	/// what key are they initially bound to. This is returned to the KeyBinder
	/// extension when its page (its Extensions tab in the Options dialog box)
	/// is initialized.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class ExtensionKeys {
		/// <summary>
		///   Boolean specifying if the keys in this group of keys are initially
		/// enabled or disabled.
		/// </summary>
		public readonly bool initially_enabled;

		/// <summary>
		///   An array with all the keys
		/// in this group.
		/// </summary>
		public readonly KeyBindings[] bindings;

		/// <summary>
		///   Creates a new ExtensionKeys object, with the entire group
		/// initially enabled.
		/// </summary>
		public ExtensionKeys(params KeyBindings[] bindings) : this(true, bindings) {}

		/// <summary>
		///   Creates a new ExtensionKeys object.
		/// </summary>
		/// <param name="initially_enabled">Specifies whether this whole group of keys is initially enabled.</param>
		/// <param name="bindings">The bindings in this group of keys.</param>
		public ExtensionKeys(bool initially_enabled, params KeyBindings[] bindings) {
			this.initially_enabled = initially_enabled;
			this.bindings = bindings;
		}
	}

	/// <summary>
	///   Class used by an extension to advertise the commands it defines.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class KeyBindings {
		/// <summary>
		///   Boolean specifying if this is initially enabled or disabled
		/// in the KeyBinder. Once the KeyBinder is activated, there is no real
		/// meaning to this; it is used when the options page for the KeyBinder
		/// is setup.
		/// </summary>
		public readonly bool initially_enabled;

		/// <summary>
		///   Command that this KeyBind
		/// binds to.
		/// </summary>
		public readonly string command;

		/// <summary>
		///   Key initially bound to this KeyBind, if any. If a command has
		/// another manager, it's ignored. This value follows the same syntax
		/// used in the KeyBinder itself.
		/// </summary>
		public readonly string key;

		/// <summary>
		///   Description to show in the KeyBinder page for this KeyBind.
		/// </summary>
		public readonly string description;

		/// <summary>
		///   Creates a new KeyBind instance.
		/// </summary>
		/// <param name="command">Command that this KeyBind binds to. This is the name of the command.</param>
		/// <param name="key">Key initially bound to this KeyBind, if any. If a command has another manager, it's ignored.</param>
		/// <param name="description">Description to show in the KeyBinder page for this KeyBind.</param>
		public KeyBindings(string command, Keys key, string description) : this(command, ParseKey(key), description) {}

		/// <summary>
		///   Creates a new KeyBind instance.
		/// </summary>
		/// <param name="command">Command that this KeyBind binds to. This is the name of the command.</param>
		/// <param name="key">Key initially bound to this KeyBind, if any. If a command has another manager, it's ignored.</param>
		/// <param name="description">Description to show in the KeyBinder page for this KeyBind.</param>
		public KeyBindings(string command, string key, string description) : this(true, command, key, description) {}

		/// <summary>
		///   Creates a new KeyBind instance, specifying if this is initially
		/// enabled or not.
		/// </summary>
		/// <param name="command">Command that this KeyBind binds to. This is the name of the command.</param>
		/// <param name="key">Key initially bound to this KeyBind, if any. If a command has another manager, it's ignored.</param>
		/// <param name="description">Description to show in the KeyBinder page for this KeyBind.</param>
		/// <param name="initially_enabled">Specifies whether this KeyBind is initially enabled. Once the KeyBinder is activated, there is no real meaning to this.</param>
		public KeyBindings(bool initially_enabled, string command, Keys key, string description) : this(initially_enabled, command, ParseKey(key), description) {}

		/// <summary>
		///   Creates a new KeyBind instance, specifying if this is initially
		/// enabled or not.
		/// </summary>
		/// <param name="command">Command that this KeyBind binds to. This is the name of the command.</param>
		/// <param name="key">Key initially bound to this KeyBind, if any. If a command has another manager, it's ignored.</param>
		/// <param name="description">Description to show in the KeyBinder page for this KeyBind.</param>
		/// <param name="initially_enabled">Specifies whether this KeyBind is initially enabled. Once the KeyBinder is activated, there is no real meaning to this.</param>
		public KeyBindings(bool initially_enabled, string command, string key, string description) {
			this.initially_enabled = initially_enabled;
			// The name is stored with the "SmartHelp3." prefix, so callers pass it without one;
			// "Foo" becomes "SmartHelp3.Foo".
			this.command = "SmartHelp3." + command;
			// Expected in the form made by ParseKey, such as "Ctrl+Shift+F5", or "None".
			this.key = key;
			this.description = description;
		}

		/// <summary>
		///   Decodes the given Keys value into a string of form x+y+...
		/// </summary>
		/// <param name="key">Value to decode.</param>
		private static string ParseKey(Keys key) {
			// Modifiers always come out in the order Ctrl, Shift, Alt, whatever order they were
			// combined in.
			string res = "";
			const Keys Modifiers = Keys.Alt | Keys.Control | Keys.Shift;
			if ((key & Modifiers) != 0) {
				if ((key & Keys.Control) != 0) res += "Ctrl+";
				if ((key & Keys.Shift) != 0) res += "Shift+";
				if ((key & Keys.Alt) != 0) res += "Alt+";
			}
			// Drops modifier bits so only the key code is looked up in the hotkey control's table.
			key &= Keys.KeyCode;
			object i = null;
			eldanix.myHashtable.Get(eldanix.Hotkey2.keymappings_template, key, out i);
			// A key code missing from the table makes the whole result "None", dropping any
			// modifiers already written; Keys.Control with no key gives "None".
			if (i != null) res += (string) i;
			else res = "None";
			return res;
		}
	}
}
