/*
 * Base class for add-in extensions. It keeps process-wide static lists of active, inactive and
 * failed extensions and of commands, and gives subclasses virtual hooks for connection, commands,
 * options and notifications. Notifications fan out to each active extension through
 * PostUserNotify, which handles one call per instance at a time and swallows handler exceptions.
 * Setting enabled moves an instance between the active and inactive lists, broadcasting
 * connecting/connected or disconnecting/disconnected notices around the hooks, and then saves the
 * disabled list.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Configuration.Install;
using eldanix;
using Extensibility;
using EnvDTE;
using System.Runtime.InteropServices;

namespace SmartHelp3
{
	[ComVisible(false)]
	public abstract class SmartHelpExtension
	{
		#region Declarations

		internal static readonly ArrayList extensions, inactive_extensions, failed_extensions;
		/// <summary>
		/// A combined view over extensions and inactive_extensions, built in the static
		/// constructor, so FindExtension can also search disabled instances.
		/// </summary>
		internal static readonly JoinedCollections all_extensions;
		internal static readonly ArrayList commands;
		protected string[] cached_guids = null;
		/// <summary>
		/// Per-instance lock that serializes OnUserNotify calls to this extension.
		/// </summary>
		protected internal readonly object usernotify_lock = new object();

		#region Delegates

		[ComVisible(false)]
		public delegate void CommandHelp(SHCommand command);

		[ComVisible(false)]
		public delegate void ExecuteCommand(SHCommand command, object param_in, ref object param_out);

		[ComVisible(false)]
		public delegate vsCommandStatus QueryCommandStatus(SHCommand command);

		#endregion

		#region Methods that are supposed to be overridden

		protected internal virtual void OnConnection(ext_ConnectMode connect_mode) {}

		protected internal virtual void OnDisconnection(ext_DisconnectMode remove_mode) {}

		protected internal virtual SHCommand[] GetCommands()
		{
			return SHCommand.empty;
		}

		protected internal virtual Options[] GetOptions()
		{
			return Options.empty;
		}

		protected internal virtual void OnExecuteCommand(SHCommand command, object param_in, ref object param_out) {}

		protected internal virtual void OnCommandHelp(SHCommand command) {}

		protected internal virtual vsCommandStatus OnQueryCommandStatus(SHCommand command)
		{
			// By default every command reports itself as enabled and supported; override this to
			// hide or grey out a command.
			return vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
		}

		protected virtual object OnUserNotify(string name, SmartHelpExtension source, object param)
		{
			return null;
		}

		#endregion

		#region Useful protected methods

		protected void BroadcastUserNotification(string name)
		{
			BroadcastUserNotification(name, null);
		}
		
		protected void BroadcastUserNotification(string name, object param)
		{
			// Any exception from one receiver is ignored, so delivery continues to the rest. The
			// sender receives its own notification if it is in the active list.
			lock(extensions)
				foreach(SmartHelpExtension sh_ext in extensions)
					try
					{
						sh_ext.PostUserNotify(name, this, param);
					}
					catch {}
		}

		public static void BroadcastUserNotificationSt(string name)
		{
			BroadcastUserNotificationSt(name, null);
		}

		public static void BroadcastUserNotificationSt(string name, object param)
		{
			lock(extensions)
				foreach(SmartHelpExtension sh_ext in extensions)
					try
					{
						// The static form has no sender instance, so receivers get a null source.
						sh_ext.PostUserNotify(name, null, param);
					}
					catch {}
		}

		/// <summary>
		/// Returns the handler's result, or null if the handler throws. The lock is held while the
		/// handler runs.
		/// </summary>
		public virtual object PostUserNotify(string name, SmartHelpExtension source, object param)
		{
			lock(usernotify_lock)
			{
				try
				{
					return OnUserNotify(name, source, param);
				}
				catch
				{
					return null;
				}
			}
		}

		public object PostUserNotify(string name, SmartHelpExtension source)
		{
			return PostUserNotify(name, source, null);
		}
		
		public object PostUserNotify(string name, object param)
		{
			return PostUserNotify(name, null, param);
		}
		
		public object PostUserNotify(string name)
		{
			return PostUserNotify(name, null, null);
		}

		protected virtual bool IsLanguageSupported()
		{
			try
			{
				// Only document windows count. Any failure, such as no active window, gives false.
				if(Globals.app.ActiveWindow.Kind != "Document") return false;
				return IsLanguageSupported(Globals.app.ActiveDocument);
			}
			catch
			{
				return false;
			}
		}

		private bool IsLanguageSupported(Document doc)
		{

			try
			{
				if(doc == null)
					return false;

				// Matches the document's language string against marker attributes on the concrete
				// type. C/C++ accepts either CPPAttribute or MCPPAttribute. Unlisted languages
				// fall through to false.
				switch (doc.Language)
				{
					case "C/C++":
						if(Attribute.IsDefined(this.GetType(), typeof(CPPAttribute))) return true;
						if(Attribute.IsDefined(this.GetType(), typeof(MCPPAttribute))) return true;
						break;

					case "CSharp":
						if(Attribute.IsDefined(this.GetType(), typeof(CSAttribute))) return true;
						break;

					case "Basic":
						if(Attribute.IsDefined(this.GetType(), typeof(VBAttribute))) return true;
						break;

					case "PlainText":
						if(Attribute.IsDefined(this.GetType(), typeof(PlainTextAttribute))) return true;
						break;

					case "HTML/XML":
						if(Attribute.IsDefined(this.GetType(), typeof(HTMLAttribute))) return true;
						break;

					case "Visual JSharp":
						if(Attribute.IsDefined(this.GetType(), typeof(JavaAttribute))) return true;
						break;
				}
			}
			catch {}

			return false;
		}

		public static SmartHelpExtension FindExtension(Type type)
		{
			return FindExtension(type, false);
		}

		public static SmartHelpExtension FindExtension(Type type, bool include_disabled)
		{
			if(type == null) return null;

			// Locks extensions before the joined view, matching the enabled property, which also
			// takes extensions first.
			lock(extensions)
				lock(all_extensions)
					foreach(SmartHelpExtension sh_ext in include_disabled ? (IEnumerable)all_extensions : (IEnumerable)extensions)
						if(sh_ext.GetType() == type) return sh_ext;

			return null;
		}

		protected internal virtual bool enabled
		{
			get
			{
				lock(extensions)
					lock(inactive_extensions)
						return extensions.IndexOf(this) != -1;
			}
			set
			{
				lock(extensions)
					lock(inactive_extensions)
					{
						if(value)
						{
							int index;
							// If the instance is not inactive, this return leaves the lock blocks
							// and skips the save below.
							if((index = inactive_extensions.IndexOf(this)) == -1) return;

							inactive_extensions.RemoveAt(index);

							try
							{
								BroadcastUserNotificationSt("ExtensionConnecting", this);
								OnConnection(ext_ConnectMode.ext_cm_External);
								BroadcastUserNotificationSt("ExtensionConnected", this);

								// The instance joins the list only after OnConnection succeeds, so
								// it does not receive its own connecting or connected notices. If
								// a step fails, the disconnect hooks run and it goes back to the
								// inactive list.
								extensions.Add(this);
							}
							catch
							{
								try
								{
									BroadcastUserNotificationSt("ExtensionDisconnecting", this);
									OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed);
									BroadcastUserNotificationSt("ExtensionDisconnected", this);
								}
								catch {}

								inactive_extensions.Add(this);
							}
						}
						else
						{
							int index;
							if((index = extensions.IndexOf(this)) == -1) return;

							// The instance is removed before the broadcasts, so it does not hear
							// its own disconnect notices. Errors from OnDisconnection are ignored,
							// and it still becomes inactive.
							extensions.RemoveAt(index);

							try
							{
								BroadcastUserNotificationSt("ExtensionDisconnecting", this);
								OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed);
								BroadcastUserNotificationSt("ExtensionDisconnected", this);
							}
							catch {}

							inactive_extensions.Add(this);
						}
					}

				// Runs after both locks are released, and only when the instance actually changed
				// lists.
				SmartHelp.SaveDisabledExtensionsList();
			}
		}

		public string Name { get { return this.ToString(); } }
		public override string ToString() { return this.GetType().Name; }
		#endregion

		#region Sorter

		[ComVisible(false)]
		public sealed class Comparer : IComparer
		{
			public int Compare(object x, object y)
			{
				// Orders by Name, which is the type name. Any object that is not an extension
				// makes the cast throw.
				return ((SmartHelpExtension)x).Name.CompareTo(((SmartHelpExtension)y).Name);
			}
		}

		#endregion
		#endregion
		#region Ctor

		static SmartHelpExtension()
		{
			extensions = new ArrayList();
			inactive_extensions = new ArrayList();
			failed_extensions = new ArrayList();

			// The failed list is left out of the joined view.
			ICollection[] cs = { extensions, inactive_extensions };
			all_extensions = new JoinedCollections(cs);

			commands = new ArrayList();
		}

		protected SmartHelpExtension() {}

		#endregion
	}
}
