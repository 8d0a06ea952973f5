/*
 * Seeds per-user registry defaults once. Init reads a persisted flag through
 * eldanix.RegistryStore, and only when that flag is still true does it go on. It then clears and
 * stores the flag, sets run_for_the_first_time, and writes a fixed table of values under HKCU.
 * Each Entry names a root key, subkey path, value name and value. The entries are written one by
 * one, so a failure on one entry skips only that entry.
 */
namespace SmartHelp3 {
using System;
using Microsoft.Win32;

/// <summary>This class will be invoked once in user lifetime, not in programmer
/// lifetime.</summary>
[System.Runtime.InteropServices.ComVisibleAttribute(false)]
public sealed class InitializeRegistry {
    private InitializeRegistry() {/*no instances*/}
    /// <summary>
    /// Immutable record of one registry write: the root key, the subkey path under it, the value
    /// name and the value to store.
    /// </summary>
    private sealed class Entry {
	public readonly RegistryKey key;
	public readonly string path;
	public readonly string value_name;
	public readonly object value;

	public Entry(RegistryKey key, string path, string value_name, object value) {
	    this.key = key;
	    this.path = path;
	    this.value_name = value_name;
	    this.value = value;
	}

    }

    /// <summary>Determines if this is the first run of SmartHelp.</summary>
    public static bool run_for_the_first_time = false;
    /// <summary>Will be attached to HKCU, RegistryStore.</summary>
    public static void Init() {
	// The field starts at true, and Init sees that unless Restore replaces it with a stored value.
	RunForTheFirstTime r = new RunForTheFirstTime();
	eldanix.RegistryStore.Restore(r);
	if (!r.value) return;
	// The flag is cleared and stored before any default is written, so a failure while writing the
	// table still leaves later calls returning early.
	r.value = false;
	eldanix.RegistryStore.Store(r);

	// Set only on the path that writes defaults; a call that returns early leaves this static at
	// its initial false.
	run_for_the_first_time = true;

	// Value names are '$'-separated: a field path, a type name and a suffix. Arrays are written as
	// a count entry holding an int plus one entry per index. For example, commands has count 4
	// with indices 0 to 3, and disabled_extensions has count 3 with indices 0 to 2. Booleans are
	// stored as the strings "true"/"false". The entries for one index are interleaved, but every
	// path/name pair is distinct, so their order does not change the result.
	Entry[] entries = {
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands$SmartHelp3.StartupExtension.StartupPage+StartupCommand[]$0824ae4f", (int)4),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.0.lifetime$SmartHelp3.StartupExtension.StartupPage+LIFETIME$713c591b", "TRY"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.0.parameters$System.String$6937a9e5", ""),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.0.command$System.String$7245e0f8", "Debug.Locals"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.0.enabled$System.Boolean$2168c9cb", "false"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.0.activation$SmartHelp3.StartupExtension.StartupPage+ACTIVATION$9c7118fb", "MODE_CHANGE_DEBUG"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.2.enabled$System.Boolean$323bfbc9", "false"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.2.activation$SmartHelp3.StartupExtension.StartupPage+ACTIVATION$91fd2439", "VSNET_STARTUP"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.3.activation$SmartHelp3.StartupExtension.StartupPage+ACTIVATION$9c174e58", "SOLUTION_OPENED"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.3.parameters$System.String$5d74cb26", ""),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.1.lifetime$SmartHelp3.StartupExtension.StartupPage+LIFETIME$f6f06cba", "TRY"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.3.command$System.String$2157eb9b", "View.SolutionExplorer"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.2.parameters$System.String$87b58ee7", ""),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.1.activation$SmartHelp3.StartupExtension.StartupPage+ACTIVATION$5d54451a", "SOLUTION_OPENED"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.1.parameters$System.String$bb77e224", ""),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.2.lifetime$SmartHelp3.StartupExtension.StartupPage+LIFETIME$623f1dd9", "0"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.2.command$System.String$dcb9873a", "SmartHelp3.SHMaximizeVSNET"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.3.enabled$System.Boolean$3d5c52c8", "false"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.1.enabled$System.Boolean$9b833fca", "false"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.3.lifetime$SmartHelp3.StartupExtension.StartupPage+LIFETIME$c2477278", "0"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\StartupExtension\Startup", "commands.1.command$System.String$a9658459", "Edit.ViewWhiteSpace"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\SmartHelp\SmartHelpConfig", "disabled_extensions$System.String[]$3973f418", (int)3),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\SmartHelp\SmartHelpConfig", "disabled_extensions.0$System.String$b5f265a0", "SmartExceptions"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\SmartHelp\SmartHelpConfig", "disabled_extensions.1$System.String$2d8d0301", "SmartOutliner"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\SmartHelp\SmartHelpConfig", "disabled_extensions.2$System.String$aaa81de2", "FileLayout"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\SpecialExtensions\OptionsExtension\OptionsDialog", "last_page$System.String$2e723f5d", @"SmartHelp\misc\Features gallery"),
	    new Entry(Registry.CurrentUser, @"Software\Utilities\RegistryStore\SmartHelp3\SpecialExtensions\FeaturesGalleryExtension\FeaturesGalleryPage", "last_page$System.String$2e723f5d", @"...FeaturesGallery.html"),
	    };

	
	// The try wraps each entry separately: an exception from CreateSubKey or SetValue abandons
	// that entry and the loop moves on to the next.
	foreach (Entry e in entries) try {
	    // CreateSubKey opens the path if it exists and creates any missing keys along it
	    // otherwise.
	    RegistryKey k = e.key.CreateSubKey(e.path);
	    try {
		// An int value is stored as a DWORD and a string as a string value, so the count entries
		// and the other fields end up with different registry kinds.
		k.SetValue(e.value_name, e.value);
	    } finally { if (k != null) k.Dispose(); }
	} catch {}
    }
}

/// <summary>
/// Holder for the first-run flag; its single field is tagged for eldanix registry persistence and
/// starts true.
/// </summary>
sealed class RunForTheFirstTime {
 [eldanix.SaveInRegistry] public bool value = true;
}


}
