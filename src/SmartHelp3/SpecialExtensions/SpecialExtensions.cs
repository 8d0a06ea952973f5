/*
 * Counts command executions, times query-command calls, times extension startup, loads some IDE
 * strings on demand and keeps About-box registry values in step with embedded resources. The three
 * statistics classes each answer the "Statistics_GetStatistics" notification with a TreeNode
 * subtree, so one caller can gather all of them into a single tree. CommandInvocations keeps its
 * live counts in a Hashtable keyed "extension$command" and merges them with the registry when its
 * timer fires, when it disconnects and before it reports. Each class that shares a Hashtable
 * across threads locks it with Monitor on the table itself.
 */
namespace SmartHelp3.SpecialExtensions {

	using System;
	using System.Collections;
	using System.Threading;
	using System.Windows.Forms;
	using System.Reflection;
	using System.IO;
	using System.Text;
	using SmartHelp3.SpecialExtensions.StatisticsExtension;
	using eldanix;
	using Win32 = eldanix.Win32;

	#region Command invocation statisitcs

	/// <summary> Counts command executions and keeps the counts in the registry. </summary>
	[InitPriority(InitPriorityAttribute.RELATIVE.AFTER, typeof(StatisticsExtension.Statistics))]
	[NotDisableable]
	[NoBugReports]
	[Done]
	internal sealed class CommandInvocations : SmartHelpSpecialExtension {

		/// <summary>
		/// The record that RegistryStore writes and reads back; the stats array is the persisted
		/// form of the counts.
		/// </summary>
		private class Statistics {
			public struct Stat {
				public readonly string extension_name;
				public readonly string command_name;
				public int count;
				public Stat(SHCommand command) {
					extension_name = command.parent.Name;
					command_name = command.name;
					count = 0;
				}
				/// <summary>
				/// Splits at the first '$', so "Ext$Cmd" gives "Ext" and "Cmd", and "Ext$a$b" gives
				/// "Ext" and "a$b". The name must contain a '$'.
				/// </summary>
				public Stat(string compiled_name, int count) {
					int pos = compiled_name.IndexOf('$');
					extension_name = compiled_name.Substring(0, pos);
					command_name = compiled_name.Substring(pos + 1);
					this.count = count;
				}
			}

			[SaveInRegistry] public Stat[] stats = new Stat[0];
		}

		/// <summary>
		/// The counts as they were last written by this instance. FlushStats uses them as the
		/// baseline for working out what happened here since then.
		/// </summary>
		private readonly Statistics base_stats;
		/// <summary>
		/// Live counts keyed "extension$command", holding boxed ints; every access is made while
		/// holding a lock on this table.
		/// </summary>
		private readonly Hashtable /* string => int */ data = new Hashtable();
		private System.Threading.Timer timer;
		/// <summary>
		/// Milliseconds, used as both the first delay and the repeat period of the flush timer.
		/// </summary>
		const int timer_period = 29842;

		public CommandInvocations() {
			base_stats = new Statistics();
			eldanix.RegistryStore.Restore(base_stats);
			// Restore keeps the empty array when nothing is stored yet, but sets null where "null"
			// is stored. The rest of the class reads stats.Length without checking.
			if (base_stats.stats == null) base_stats.stats = new Statistics.Stat[0];
		}

		protected internal override void OnConnection(Extensibility.ext_ConnectMode connect_mode) {
			Globals.smarthelp.before_execute += OnBeforeExecuteCommand;
			// The callback runs on a thread-pool thread, which is why FlushStats takes the lock on
			// data.
			timer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTimer), null, timer_period, timer_period);
		}
		/// <summary>
		/// Unhooks and stops the timer before the last flush, so no executions or timer ticks
		/// arrive after it.
		/// </summary>
		protected internal override void OnDisconnection(Extensibility.ext_DisconnectMode remove_mode) {
			Globals.smarthelp.before_execute -= OnBeforeExecuteCommand;
			if (timer != null) { timer.Dispose(); timer = null; }
			FlushStats();
		}

		protected override object OnUserNotify(string name, SmartHelpExtension source, object param) {
			switch (name) {
				// Rebuilds data with one entry for each registered command, starting from its
				// restored count. The locks are taken in the order commands, then data.
				case "StartupFinished":
					Monitor.Enter(SmartHelpExtension.commands);
					try {
						Monitor.Enter(data);
						try {
							Hashtable /* string => int */ stored_counts = new Hashtable(base_stats.stats.Length);
							foreach (Statistics.Stat ss in base_stats.stats)
								stored_counts[ss.extension_name + "$" + ss.command_name] = ss.count;
							// Entries for commands that no longer exist are dropped here, and they
							// are left out of the registry at the next flush because it writes
							// only what is in data.
							data.Clear();
							foreach (SHCommand command in SmartHelpExtension.commands) {
								object stored_count = 0;
								string key = command.parent.Name + "$" + command.name;
								// 0 is the starting value passed by ref to the lookup, to be used
								// for a command with no stored count.
								myHashtable.GetTransparent(stored_counts, key, ref stored_count);
								data[key] = stored_count;
							}
						} finally {
							Monitor.Exit(data);
						}
					} finally {
						Monitor.Exit(SmartHelpExtension.commands);
					}
					break;
				// Flushes first so the report includes counts that reached the registry from
				// elsewhere. It then groups the commands under one node per extension and sorts
				// both levels.
				case "Statistics_GetStatistics":
					FlushStats();
					Monitor.Enter(data);
					try {
						Hashtable extensions = new Hashtable();
						foreach (DictionaryEntry de in data) {
							int pos = ((string)de.Key).IndexOf('$');
							string extension_name = ((string)de.Key).Substring(0, pos);
							string command_name = ((string)de.Key).Substring(pos + 1);
							ArrayList commands;
							if (!extensions.ContainsKey(extension_name)) extensions[extension_name] = commands = new ArrayList();
							else commands = (ArrayList)extensions[extension_name];
							int count = (int)de.Value;
							// For example, 0 gives "Cmd: never" in gray, 1 gives "Cmd: once" and 5
							// gives "Cmd: 5 times".
							switch (count) {
								case 0:
									TreeNode node = new TreeNode(command_name + ": never");
									node.ForeColor = System.Drawing.Color.Gray;
									commands.Add(node);
									break;
								case 1:
									commands.Add(new TreeNode(command_name + ": once"));
									break;
								case 2:
									commands.Add(new TreeNode(command_name + ": twice"));
									break;
								default:
									commands.Add(new TreeNode(command_name + ": " + count.ToString() + " times"));
									break;
							}
						}
						ArrayList extension_nodes = new ArrayList();
						foreach (DictionaryEntry de in extensions) {
							TreeNode extension_node = new TreeNode((string)de.Key);
							ArrayList commands = (ArrayList)de.Value;
							commands.Sort(new TreeNodeComparer());
							extension_node.Nodes.AddRange((TreeNode[])commands.ToArray(typeof(TreeNode)));
							extension_nodes.Add(extension_node);
						}
						extension_nodes.Sort(new TreeNodeComparer());
						TreeNode root = new TreeNode("Command executions");
						root.Nodes.AddRange((TreeNode[])extension_nodes.ToArray(typeof(TreeNode)));
						return root;
					} finally {
						Monitor.Exit(data);
					}
			}
			return null;
		}

		/// <summary>
		/// Only keys already in data are incremented, so executions that happen before
		/// "StartupFinished" fills data are not counted.
		/// </summary>
		private object OnBeforeExecuteCommand(SHCommand command) {
			Monitor.Enter(data);
			try {
				string name = command.parent.Name + "$" + command.name;
				object count;
				if (myHashtable.Get(this.data, name, out count)) data[name] = (int)count + 1;
				// commands that are not in sync with our list are not added.
			} finally {
				Monitor.Exit(data);
			}
			return null;
		}

		private void OnTimer(object state) {
			FlushStats();
		}

		/// <summary>
		/// Merges the live counts with the registry as live minus baseline plus registry. For
		/// example, with a baseline of 5, a live count of 8 (three runs here) and a registry value
		/// of 7 (two added elsewhere), the result is 8 - 5 + 7 = 10, so neither side's increments
		/// are lost.
		/// </summary>
		private void FlushStats() {
			Monitor.Enter(data);
			try {
				Hashtable stored_counts = new Hashtable(base_stats.stats.Length);
				foreach (Statistics.Stat ss in base_stats.stats)
					stored_counts[ss.extension_name + "$" + ss.command_name] = ss.count;

				// The registry is read again on every flush because another writer may have
				// changed it since the last Store.
				Statistics new_from_registry = new Statistics();
				RegistryStore.Restore(new_from_registry);
				Hashtable registry_counts = new Hashtable(new_from_registry.stats.Length);
				foreach (Statistics.Stat ss in new_from_registry.stats)
					registry_counts[ss.extension_name + "$" + ss.command_name] = ss.count;

				// The results go into a copy because data cannot be changed while it is being
				// enumerated.
				Hashtable new_data = new Hashtable(data);
				foreach (DictionaryEntry de in data) {
					object stored_count = 0;
					myHashtable.GetTransparent(stored_counts, de.Key, ref stored_count);
					object registry_count = 0;
					myHashtable.GetTransparent(registry_counts, de.Key, ref registry_count);

					new_data[de.Key] = (int)de.Value - (int)stored_count + (int)registry_count;
				}
				data.Clear();
				ArrayList al = new ArrayList();
				foreach (DictionaryEntry de in new_data) {
					data[de.Key] = de.Value;
					// Zero counts stay in data but are not stored. Every key was built with '$',
					// so it fits the parsing Stat constructor.
					if ((int)de.Value > 0) al.Add(new Statistics.Stat((string)de.Key, (int)de.Value));
				}

				// Becomes the new baseline, equal to what is about to be stored.
				base_stats.stats = (Statistics.Stat[])al.ToArray(typeof(Statistics.Stat));
				RegistryStore.Store(base_stats);
			} finally {
				Monitor.Exit(data);
			}
		}
	}

	#endregion

	#region LanguageIndependence

	/// <summary> Loads some Visual Studio UI strings from the IDE's own resources. </summary>
	[NoBugReports]
	[Done]
	[NotDisableable]
	internal sealed class LanguageIndependence : SmartHelpSpecialExtension {
		/// <summary>
		/// Win32 LoadString: it copies a string-table entry of the module into buffer and returns
		/// the number of characters copied, or 0.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		static extern int LoadString(uint hinstance, int id, System.Text.StringBuilder buffer, int buffer_len);

		/// <summary>
		/// Construction replaces dest.text with a callback, so the string is loaded only when it is
		/// first asked for and not at startup.
		/// </summary>
		private sealed class LIData {
			private readonly Globals.strings dest;
			private readonly string dll;
			private readonly int outer_ordinal, inner_ordinal;
			public LIData(Globals.strings dest, string dll, int outer_ordinal, int inner_ordinal) {
				this.dest = dest;
				this.dll = dll;
				this.outer_ordinal = outer_ordinal;
				this.inner_ordinal = inner_ordinal;
				Plant();
			}
			private void Plant() {
				dest.text = new Globals.strings.DelayedString.GimmeString(ProvideString);
			}
			/// <summary>
			/// Returns null if the module is not loaded, if LoadString copies nothing or if
			/// anything throws. Text longer than the 512-character buffer comes back cut short.
			/// </summary>
			private string ProvideString() {
				try {
					uint hinstance = Win32.GetModuleHandle(dll);
					if (hinstance == 0) return null;
					StringBuilder buffer = new StringBuilder(512);
					if (LoadString(hinstance, inner_ordinal, buffer, buffer.Capacity) == 0) return null;
					return buffer.ToString();
				} catch {
					return null;
				}
			}
		}

		/// <summary>
		/// Building these objects during field initialisation is what plants the callbacks; the
		/// array keeps them reachable.
		/// </summary>
		private readonly LIData[] lds = new LIData[] { 
			new LIData(Globals.VC_CONTENTS_TAB[0], "vsbrowseui.dll", 92, 1462),
		};

	}

	#endregion

	#region QueryCommandTimes

	/// <summary> Collects query-command times. </summary>
	[InitPriority(InitPriorityAttribute.RELATIVE.AFTER, typeof(Statistics))]
	[NoBugReports]
	[NotDisableable]
	[Done]
	internal sealed class QueryCommandTimes : SmartHelpSpecialExtension {
		/// <summary>
		/// For each command, Tuple2.first holds the total elapsed ticks and second holds the start
		/// ticks of the call in progress, or 0 when none is running.
		/// </summary>
		readonly Hashtable /* SmartHelpExtension => Hashtable (command name => Tuple2 (long, long)) */ data = new Hashtable();
		public QueryCommandTimes() { }

		protected internal override void OnConnection(Extensibility.ext_ConnectMode connect_mode) {
			Globals.smarthelp.before_query += OnBeforeQueryCommand;
			Globals.smarthelp.after_query += OnAfterQueryCommand;
		}
		protected internal override void OnDisconnection(Extensibility.ext_DisconnectMode remove_mode) {
			Globals.smarthelp.before_query -= OnBeforeQueryCommand;
			Globals.smarthelp.after_query -= OnAfterQueryCommand;
		}

		/// <summary>
		/// Ticks are 100 ns each, so dividing by 10000 gives whole milliseconds; 25,000 ticks shows
		/// as "2ms". An extension's total is summed in ticks before dividing, so it can exceed the
		/// sum of its rounded rows.
		/// </summary>
		protected override object OnUserNotify(string name, SmartHelpExtension source, object param) {
			if (name == "Statistics_GetStatistics") {
				Monitor.Enter(data);
				try {
					TreeNode root = new TreeNode("Query-command times");
					ArrayList extension_nodes = new ArrayList();
					foreach (DictionaryEntry de in data) {
						ArrayList list = new ArrayList();
						long sum = 0;
						foreach (DictionaryEntry de2 in (Hashtable)de.Value) {
							long ticks = (long)((Tuple2)de2.Value).first;
							list.Add(new TreeNode(de2.Key.ToString() + ": " + (ticks / 10000).ToString() + "ms"));
							sum += ticks;
						}
						list.Sort(new TreeNodeComparer());
						TreeNode extension_node = new TreeNode(((SmartHelpExtension)de.Key).Name + ": " + (sum / 10000).ToString() + "ms");
						extension_node.Nodes.AddRange((TreeNode[])list.ToArray(typeof(TreeNode)));
						extension_nodes.Add(extension_node);
					}
					extension_nodes.Sort(new TreeNodeComparer());
					root.Nodes.AddRange((TreeNode[])extension_nodes.ToArray(typeof(TreeNode)));
					return root;
				} finally {
					Monitor.Exit(data);
				}
			}
			return null;
		}

		/// <summary>
		/// Creates the per-extension and per-command entries on first use, then stamps the start
		/// time. A second before-call with no after-call in between overwrites the earlier start.
		/// </summary>
		private object OnBeforeQueryCommand(SHCommand command) {
			object command_dict;
			Hashtable command_dict_;
			object command_info;

			Monitor.Enter(data);
			try {
				if (myHashtable.Get(data, command.parent, out command_dict)) command_dict_ = (Hashtable)command_dict;
				else command_dict_ = (Hashtable)(data[command.parent] = new Hashtable());
				if (!myHashtable.Get(command_dict_, command.name, out command_info))
					command_info = command_dict_[command.name] = new Tuple2(0L, null);
				((Tuple2)command_info).second = DateTime.Now.Ticks;
			} finally {
				Monitor.Exit(data);
			}
			return null;
		}

		/// <summary>
		/// Adds the elapsed time only when a start is recorded, then resets it to 0, so a stray
		/// after-call is not counted twice.
		/// </summary>
		private void OnAfterQueryCommand(SmartHelp3.SHCommand command) {
			object command_dict;
			Hashtable command_dict_;
			object command_info;

			Monitor.Enter(data);
			try {
				if (myHashtable.Get(data, command.parent, out command_dict)) {
					command_dict_ = (Hashtable)command_dict;
					if (myHashtable.Get(command_dict_, command.name, out command_info)) {
						Tuple2 ticks = (Tuple2)command_info;
						if ((long)ticks.second != 0) {
							ticks.first = (long)ticks.first + DateTime.Now.Ticks - (long)ticks.second;
							ticks.second = 0L;
						}
					}
				}
			} finally {
				Monitor.Exit(data);
			}
		}
	}

	#endregion

	[InitPriority(InitPriorityAttribute.RELATIVE.AFTER, typeof(Statistics))]
	[NoBugReports]
	[NotDisableable]
	[Done]
	internal sealed class StartupTimes : SmartHelpSpecialExtension {

		/// <summary>
		/// Start ticks keyed by the notification's param object, held until the matching completion
		/// arrives.
		/// </summary>
		readonly Hashtable /* object => long */ tracking_time = new Hashtable();
		/// <summary>
		/// Accumulated milliseconds for each extension; adding and connecting times go into the
		/// same total.
		/// </summary>
		internal readonly Hashtable /* SmartHelpExtension => int */ startup_times = new Hashtable();
		public StartupTimes() { }

		protected override object OnUserNotify(string name, SmartHelpExtension source, object param) {
			switch (name) {
				case "ExtensionAdding":
				case "ExtensionConnecting":
					tracking_time[param] = DateTime.Now.Ticks;
					break;
				case "ExtensionAdded":
					object time;
					// param is a Tuple2 of (tracking key, extension). A completion with no
					// recorded start is ignored.
					if (!myHashtable.Get(tracking_time, ((Tuple2)param).first, out time)) break;
					tracking_time.Remove(((Tuple2)param).first);
					object old_value = 0;
					myHashtable.GetTransparent(startup_times, ((Tuple2)param).second, ref old_value);
					// For example, 35,000,000 elapsed ticks add 3500 ms to the extension's total.
					startup_times[((Tuple2)param).second] = (int)old_value + (int)((DateTime.Now.Ticks - (long)time) / 10000);
					break;
				case "ExtensionConnected":
					// Connecting is tracked by the extension itself, so it is wrapped as both the
					// key and the extension, and the "ExtensionAdded" logic is reused.
					param = new Tuple2(param, param);
					goto case "ExtensionAdded";
				case "Statistics_GetStatistics":
					ArrayList /* TreeNode */ list = new ArrayList();
					foreach (DictionaryEntry kv in startup_times) {
						list.Add(new TreeNode(
							((SmartHelpExtension)kv.Key).Name + ": " + kv.Value.ToString() + "ms"));
					}
					list.Sort(new TreeNodeComparer());
					return new TreeNode("Startup times", (TreeNode[])list.ToArray(typeof(TreeNode)));
			}
			return null;
		}
	}

	/// <summary> Updates the VS About dialog box. </summary>
	[NoBugReports]
	[Done]
	[NotDisableable]
	[InitPriority(InitPriorityAttribute.RELATIVE.AFTER, typeof(OptionsExtension.Options))]
	internal sealed class VSAboutDialog : SmartHelpSpecialExtension {

		private VSAboutDialog() { Setup(); }

		/// <summary>
		/// Updates both the current-user key and the local-machine key; a null key is skipped.
		/// </summary>
		internal static void Setup() {
			Setup(SmartHelp.GetSmartHelpRegKeyCU());
			Setup(SmartHelp.GetSmartHelpRegKeyLM());
		}

		/// <summary>
		/// The key is disposed here. Each value is rewritten only if it already exists and differs
		/// from the embedded resource. Errors are swallowed per value, so a failure on the icon
		/// does not stop the details update.
		/// </summary>
		internal static void Setup(Microsoft.Win32.RegistryKey key) {
			if (key == null) return;
			using (key) {
				try {
					object current = key.GetValue("AboutBoxIcon");
					if (current != null) {
						byte[] content;
						using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream(SmartHelp.GetFullResourceName(null, "...SmartHelp.ico"))) {
							// The checked cast throws on a length that does not fit a uint, and
							// the catch below absorbs it.
							content = new byte[checked((uint)str.Length)];
							str.Read(content, 0, (int)str.Length);
						}
						// Rewrites the value when the stored one is not a byte array or its
						// contents differ.
						if (
							!(current is byte[])
							|| !Utils.AreArraysEqual(content, (byte[])current)
							) {
							key.SetValue("AboutBoxIcon", content);
						}
					}
				} catch { }
				try {
					object current = key.GetValue("AboutBoxDetails");
					if (current != null) {
						byte[] content;
						using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream(SmartHelp.GetFullResourceName(null, "...SmartHelp.about"))) {
							content = new byte[checked((uint)str.Length)];
							str.Read(content, 0, (int)str.Length);
						}
						string details = Utils.StringFromByteArray(content);
						// Compared as text, so the value is written only when the stored string
						// differs or is of another type.
						if (!(current is string) || details != (string)current) {
							key.SetValue("AboutBoxDetails", details);
						}
					}
				} catch { }
			}
		}

	}
}
