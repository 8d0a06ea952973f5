using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections;
using Extensibility;
using EnvDTE;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using stdole;
using eldanix;
using Microsoft.Win32;
using System.IO;

namespace SmartHelp3
{
	/// <summary>The Command-Line Help Addin</summary>
	[Release][ComVisible(false)]
	public sealed partial class SmartHelp
	{
		public const string toolbar_name = "SmartHelp";

		public const string MSG_EXTENSION_ADDING = "ExtensionAdding";
		public const string MSG_EXTENSION_ADDED = "ExtensionAdded";
		public const string MSG_EXTENSION_ADDED_DISABLED = "ExtensionAddedDisabled";
		public const string MSG_EXTENSION_CONNECTING = "ExtensionConnecting";
		public const string MSG_EXTENSION_CONNECTED = "ExtensionConnected";
		public const string MSG_EXTENSION_DISCONNECTING = "ExtensionDisconnecting";
		public const string MSG_EXTENSION_DISCONNECTED = "ExtensionDisconnected";
		public const string MSG_STARTUP_FINISHED = "StartupFinished";
		public const string MSG_SHUTDOWN_BEGAN = "ShutdownBegan";

		private static readonly uint[] mask_pixels = new uint[] {
			1U <<  7, 1U <<  6, 1U <<  5, 1U <<  4, 1U <<  3, 1U <<  2, 1U <<  1, 1U <<  0,
			1U <<  15, 1U <<  14, 1U <<  13, 1U <<  12, 1U <<  11, 1U <<  10, 1U <<  9, 1U <<  8
		};

		//---------------------------------------------------------------------------
		// SmartHelp Extension Base
		//---------------------------------------------------------------------------

		/// <summary>A command status and text override notify handler</summary>
		public delegate object CommandNotifyOverrideHandler(SHCommand command);
		/// <summary>A command status and text notify handler</summary>
		public delegate void CommandNotifyHandler(SHCommand command);

		/// <summary>A command status and text query override notify event</summary>
		public event CommandNotifyOverrideHandler before_query {[MethodImpl(MethodImplOptions.Synchronized)] add { before_query_handlers += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { before_query_handlers -= value; }}
		/// <summary>A command status and text query notify event</summary>
		public event CommandNotifyHandler       after_query  {[MethodImpl(MethodImplOptions.Synchronized)] add { after_query_handlers += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { after_query_handlers -= value; }}
		/// <summary>A command status and text query override notify event</summary>
		public event CommandNotifyOverrideHandler before_execute {[MethodImpl(MethodImplOptions.Synchronized)] add { before_execute_handlers += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { before_execute_handlers -= value; }}
		/// <summary>A command status and text query notify event</summary>
		public event CommandNotifyHandler       after_execute  {[MethodImpl(MethodImplOptions.Synchronized)] add { after_execute_handlers += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { after_execute_handlers -= value; }}
		/// <summary>A command override notify event</summary>
		public event CommandNotifyOverrideHandler before_help {[MethodImpl(MethodImplOptions.Synchronized)] add { before_help_handlers += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { before_help_handlers -= value; }}
		/// <summary>A command notify event</summary>
		public event CommandNotifyHandler		  after_help  {[MethodImpl(MethodImplOptions.Synchronized)] add { after_help_handlers += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { after_help_handlers -= value; }}

		//---------------------------------------------------------------------------
		// SmartHelp Extension Base
		//---------------------------------------------------------------------------

		private CommandNotifyOverrideHandler before_query_handlers, before_execute_handlers, before_help_handlers;
		private CommandNotifyHandler after_query_handlers, after_execute_handlers, after_help_handlers;
		private int run_state = 3;
		private bool connected = false;
		public readonly object NULL_overridden = new Object();
		private SolutionEvents solution_events;
		private Microsoft.VisualStudio.CommandBars.CommandBar command_bar;

		//---------------------------------------------------------------------------
		// Constructor
		//---------------------------------------------------------------------------

		/// <summary>Initialize SmartHelp and the extensions</summary>
		public SmartHelp()
		{
		#if DEBUG
			Globals.global_logging = true;
		#else
			Globals.global_logging = RegConfig.GetValue("Debug", 0) == 1;
		#endif
			Globals.logging = true;
		}

		/// <summary>Load an executable and get the 4-part FileVersion</summary>
		[DllImport("kernel32.dll")] internal static extern void GetSystemInfo(int system_info_ptr);
		[DllImport("kernel32.dll")] private	static extern int GetModuleFileNameA(uint module, int filename_ptr, int size);
		[DllImport("version.dll")] private	static extern unsafe uint GetFileVersionInfoSizeA(int filename_ptr, uint* handle);
		[DllImport("version.dll")] private	static extern bool GetFileVersionInfoA(int filename_ptr, uint handle, uint len, int data_ptr);
		[DllImport("version.dll", CharSet=CharSet.Ansi)] private unsafe static extern bool VerQueryValueA(int block_ptr, string subblock, int buffer_ptr, uint* len);
		[StructLayout(LayoutKind.Sequential)] internal struct SYSTEM_INFO {
			public ushort wProcessorArchitecture;
			public ushort wReserved;
			public int dwPageSize;
			public uint lpMinimumApplicationAddress;
			public uint lpMaximumApplicationAddress;
			public uint dwActiveProcessorMask;
			public int dwNumberOfProcessors;
			public int dwProcessorType;
			public int dwAllocationGranularity;
			public short wProcessorLevel;
			public short wProcessorRevision;
		}

		[StructLayout(LayoutKind.Sequential)] internal struct PICTDESC {
			public int cbSizeOfStruct;
			public int picType;
			public int hbitmap;
			public int hpal;
			public int reserved;
		}
		[DllImport("olepro32.dll")] internal unsafe static extern int OleCreatePictureIndirect(PICTDESC* pictdesc, Guid* iidref, bool own, ref IPictureDisp picdisp_ptr);

		[StructLayout(LayoutKind.Sequential)] private struct LANGANDCODEPAGE {
			public ushort wLanguage;
			public ushort wCodePage;
		}

		/// <summary>The path of a loaded executable (module 0: this process' own) and its FileVersion, null when it has none</summary>
		internal static unsafe string GetFileVersion(uint module, out string filename)
		{
			byte* name = stackalloc byte[260];
			filename = new string((sbyte*)name, 0, GetModuleFileNameA(module, (int)name, 260));
			uint handle;
			uint size = GetFileVersionInfoSizeA((int)name, &handle);
			if(size == 0)
				return null;
			byte[] data = new byte[size];
			fixed(byte* block = data)
			{
				int value;
				uint length;
				// The first language and code page the file lists names its string table.
				if(!GetFileVersionInfoA((int)name, handle, size, (int)block) || !VerQueryValueA((int)block, @"\VarFileInfo\Translation", (int)&value, &length) || length < sizeof(LANGANDCODEPAGE))
					return null;
				LANGANDCODEPAGE* translation = (LANGANDCODEPAGE*)value;
				if(!VerQueryValueA((int)block, string.Format(@"\StringFileInfo\{0:x4}{1:x4}\FileVersion", translation->wLanguage, translation->wCodePage), (int)&value, &length))
					return null;
				return new string((sbyte*)value);
			}
		}

		//---------------------------------------------------------------------------
		// Command Bar Commands Hook
		//---------------------------------------------------------------------------

		/// <summary>Hook command status request</summary>
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			if(run_state != 3)
			try
			{
				status = vsCommandStatus.vsCommandStatusInvisible;
				if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
				{
					SHCommand command = GetCommand(commandName);
					if(command != null)
					{
						lock(command.parent.usernotify_lock)
						{
							object ret;
							ret = null;
							if(before_query_handlers != null)
								ret = before_query_handlers(command);
							if(ret == null)
							{
								if(command.query != null)
									status = command.query(command);
								else
									status = command.parent.OnQueryCommandStatus(command);
							}
							else
								status = ret == NULL_overridden ? vsCommandStatus.vsCommandStatusUnsupported : (vsCommandStatus)ret;

							if(after_query_handlers != null)
								after_query_handlers(command);
						}
					}
				}
			}
			catch
			{
				status = vsCommandStatus.vsCommandStatusUnsupported;
			}
			else
				status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
		}

		/// <summary>Hook command keypress and menu command</summary>
		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			if(run_state != 3)
			try
			{
				handled = false;
				SHCommand command = GetCommand(commandName);
				if(command != null)
				{
					lock(command.parent.usernotify_lock)
					{
						if(executeOption != vsCommandExecOption.vsCommandExecOptionShowHelp)
						{
							object ret;
							ret = null;
							if(before_execute_handlers != null)
								ret = before_execute_handlers(command);
							if(ret == null)
							{
								if(command.execute != null)
									command.execute(command, varIn, ref varOut);
								else
									command.parent.OnExecuteCommand(command, varIn, ref varOut);
							}
							if(after_execute_handlers != null)
								after_execute_handlers(command);
						}
						else
						{
							object ret;
							ret = null;
							if(before_help_handlers != null)
								ret = before_help_handlers(command);
							if(ret == null)
							{
								if(command.help != null)
									command.help(command);
								else
									command.parent.OnCommandHelp(command);
							}
							if(after_help_handlers != null)
								after_help_handlers(command);
						}
					}
					handled = true;
				}
			}
			catch
			{}
			else
				handled = false;
		}

		/// <summary>Find this command in the list.</summary>
		private static SHCommand GetCommand(string name)
		{
			if(name.StartsWith("SmartHelp3."))
			lock(SmartHelpExtension.commands)
			{
				name = name.Substring("SmartHelp3.".Length);
				foreach(SHCommand command in SmartHelpExtension.commands)
					if(command.name == name)
						return command;
			}
			return null;
		}

		/// <summary>Set the toolbar button image from a Bitmap resource</summary>
		private static void SetToolbarButtonImage(Assembly assembly, Microsoft.VisualStudio.CommandBars.CommandBarButton cbb, string resource_name)
		{
			int transparent_mask = Utils.RGB(0, 255, 0);
			int percentage = resource_name.LastIndexOf('%');
			if(percentage != -1)
			{
				int comma1 = resource_name.IndexOf(',', percentage);
				int comma2 = resource_name.LastIndexOf(',');
				if(comma1 > percentage && comma2 > comma1)
				{
					transparent_mask = Utils.RGB(int.Parse(resource_name.Substring(percentage + 1, comma1 - percentage - 1)),
						int.Parse(resource_name.Substring(comma1 + 1, comma2 - comma1 - 1)),
						int.Parse(resource_name.Substring(comma2 + 1)));
					resource_name = resource_name.Substring(0, percentage);
				}
			}
			SetToolbarButtonImage(assembly, cbb, resource_name, transparent_mask);
		}

		/// <summary>Set the toolbar button image and its mask from a 16x16 Bitmap resource</summary>
		private static unsafe void SetToolbarButtonImage(Assembly assembly, Microsoft.VisualStudio.CommandBars.CommandBarButton cbb, string resource_name, int transparent_mask)
		{
			using(Bitmap bmp = LoadBitmap(assembly, resource_name))
			using(Bitmap mask = new Bitmap(16, 16, System.Drawing.Imaging.PixelFormat.Format1bppIndexed))
			{
				// White mask pixels are transparent: a set bit picks palette entry 1, white.
				System.Drawing.Imaging.BitmapData data = mask.LockBits(new Rectangle(0, 0, 16, 16), System.Drawing.Imaging.ImageLockMode.WriteOnly, mask.PixelFormat);
				try
				{
					for(int y = 0; y < 16; y++)
					{
						uint row = 0;
						for(int x = 0; x < 16; x++)
							if(x < bmp.Width && y < bmp.Height && Utils.RGB(bmp.GetPixel(x, y)) == transparent_mask)
								row |= mask_pixels[x];
						*(ushort*)((byte*)data.Scan0 + y * data.Stride) = (ushort)row;
					}
				}
				finally
				{
					mask.UnlockBits(data);
				}
				cbb.Picture = (StdPicture)CreatePicture(bmp);
				cbb.Mask = (StdPicture)CreatePicture(mask);
			}
		}

		/// <summary>An OLE picture that owns a copy of the bitmap</summary>
		internal static unsafe IPictureDisp CreatePicture(Bitmap bmp)
		{
			PICTDESC pd = new PICTDESC();
			pd.cbSizeOfStruct = sizeof(PICTDESC);
			pd.picType = 1; // PICTYPE_BITMAP
			pd.hbitmap = bmp.GetHbitmap().ToInt32();
			Guid iid = typeof(IPictureDisp).GUID;
			IPictureDisp pic = null;
			Marshal.ThrowExceptionForHR(OleCreatePictureIndirect(&pd, &iid, true, ref pic));
			return pic;
		}

		//---------------------------------------------------------------------------
		// Connection
		//---------------------------------------------------------------------------

		/// <summary>Load the extensions, register their commands, build the command bar and connect them</summary>
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			// SmartHelp stays inactive in a command line build (run_state stays 3).
			if(connected || connectMode == ext_ConnectMode.ext_cm_CommandLine)
				return;
			connected = true;

			InitializeRegistry.Init();
			ReadGlobalConfig();
			SmartHelpConfig cfg = new SmartHelpConfig();
			RegistryStore.Restore(cfg);

			#region ---------- Find the extensions ----------

			ArrayList types = new ArrayList();
			ArrayList assemblies = new ArrayList();
			assemblies.Add(Assembly.GetExecutingAssembly());
			foreach(string path in GetSHPaths())
				if(Directory.Exists(path))
					foreach(string file in Directory.GetFiles(path, "*.dll"))
						try
						{
							if(string.Compare(Path.GetFullPath(file), Assembly.GetExecutingAssembly().Location, true) == 0)
								continue;
							Assembly assembly = Assembly.LoadFrom(file);
							foreach(AssemblyName name in assembly.GetReferencedAssemblies())
								if(name.Name == Assembly.GetExecutingAssembly().GetName().Name)
								{
									assemblies.Add(assembly);
									break;
								}
						}
						catch {}
			float version = float.Parse(Globals.PRODUCT_VERSION, System.Globalization.CultureInfo.InvariantCulture);
			foreach(Assembly assembly in assemblies)
			{
				Type[] assembly_types;
				try
				{
					assembly_types = assembly.GetTypes();
				}
				catch(ReflectionTypeLoadException e)
				{
					assembly_types = e.Types;
				}
				MinimalSmartHelpVersionSupportedAttribute assembly_min = (MinimalSmartHelpVersionSupportedAttribute)Attribute.GetCustomAttribute(assembly, typeof(MinimalSmartHelpVersionSupportedAttribute));
				if(assembly_min != null && assembly_min.ver > version)
					continue;
				foreach(Type type in assembly_types)
				{
					if(type == null || type.IsAbstract || !type.IsSubclassOf(typeof(SmartHelpExtension)))
						continue;
					if(Attribute.IsDefined(type, typeof(DisableExtensionAttribute)))
						continue;
					MinimalSmartHelpVersionSupportedAttribute min = (MinimalSmartHelpVersionSupportedAttribute)Attribute.GetCustomAttribute(type, typeof(MinimalSmartHelpVersionSupportedAttribute));
					if(min != null && min.ver > version)
						continue;
					types.Add(new Tuple3(InitPriorityAttribute.GetMe(type), assembly, type));
				}
			}
			types.Sort(new ExtensionSorter());
			#endregion
			#region ---------- Create them ----------

			ArrayList disabled = new ArrayList(cfg.disabled_extensions);
			ArrayList created = new ArrayList();
			foreach(Tuple3 t in types)
			{
				Type type = (Type)t.third;
				SmartHelpExtension ext;
				try
				{
					SmartHelpExtension.BroadcastUserNotificationSt(MSG_EXTENSION_ADDING, type);
					ext = (SmartHelpExtension)Activator.CreateInstance(type, true);
				}
				catch
				{
					lock(Globals.failed_extensions)
						Globals.failed_extensions.Add(type);
					continue;
				}
				created.Add(ext);
				if(disabled.Contains(type.Name) && !Attribute.IsDefined(type, typeof(NotDisableableAttribute)))
				{
					lock(Globals.inactive_extensions)
						Globals.inactive_extensions.Add(ext);
					SmartHelpExtension.BroadcastUserNotificationSt(MSG_EXTENSION_ADDED_DISABLED, new Tuple2(type, ext));
				}
				else
				{
					lock(Globals.extensions)
						Globals.extensions.Add(ext);
					SmartHelpExtension.BroadcastUserNotificationSt(MSG_EXTENSION_ADDED, new Tuple2(type, ext));
				}
			}
			#endregion
			#region ---------- Register the commands ----------

			ArrayList buttons = new ArrayList();
			foreach(SmartHelpExtension ext in created)
			{
				SHCommand[] commands;
				try
				{
					commands = ext.GetCommands();
				}
				catch
				{
					continue;
				}
				ButtonGroup group = (ButtonGroup)Attribute.GetCustomAttribute(ext.GetType(), typeof(ButtonGroup));
				if(group == null)
					group = OnOffButtonGroupAttribute.@default;
				foreach(SHCommand command in commands)
				{
					command.parent = ext;
					lock(SmartHelpExtension.commands)
						SmartHelpExtension.commands.Add(command);
					Command vs_command;
					try
					{
						vs_command = Globals.app.Commands.Item(Globals.command_prefix + command.name, -1);
					}
					catch
					{
						object[] context_guids = new object[] {};
						vs_command = Globals.app.Commands.AddNamedCommand(Globals.addin, command.name, command.button, command.tooltip, true, 0, ref context_guids,
							(int)(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled));
					}
					if(command.resource != null)
						buttons.Add(new Tuple3(group.group, command, vs_command));
				}
			}
			#endregion
			#region ---------- Build the command bar ----------

			try
			{
				try
				{
					Globals.app.Commands.RemoveCommandBar(((Microsoft.VisualStudio.CommandBars.CommandBars)Globals.app.CommandBars)[toolbar_name]);
				}
				catch {}
				command_bar = (Microsoft.VisualStudio.CommandBars.CommandBar)Globals.app.Commands.AddCommandBar(toolbar_name, vsCommandBarType.vsCommandBarTypeToolbar, null, 1);
				// A stable sort: the groups in order, each keeps its extensions' order.
				for(int i = 1; i < buttons.Count; i++)
					for(int j = i; j > 0 && (int)((Tuple3)buttons[j - 1]).first > (int)((Tuple3)buttons[j]).first; j--)
					{
						object swap = buttons[j];
						buttons[j] = buttons[j - 1];
						buttons[j - 1] = swap;
					}
				int last_group = int.MinValue;
				foreach(Tuple3 b in buttons)
				{
					SHCommand command = (SHCommand)b.second;
					Microsoft.VisualStudio.CommandBars.CommandBarButton cbb = (Microsoft.VisualStudio.CommandBars.CommandBarButton)((Command)b.third).AddControl(command_bar, command_bar.Controls.Count + 1);
					if(last_group != int.MinValue && (int)b.first != last_group)
						cbb.BeginGroup = true;
					last_group = (int)b.first;
					try
					{
						SetToolbarButtonImage(command.assembly, cbb, command.resource);
					}
					catch {}
				}
				command_bar.Position = cfg.commandbar_position;
				if(cfg.commandbar_row_index != -1)
					command_bar.RowIndex = cfg.commandbar_row_index;
				if(cfg.commandbar_top != -1)
					command_bar.Top = cfg.commandbar_top;
				if(cfg.commandbar_left != -1)
					command_bar.Left = cfg.commandbar_left;
				if(cfg.commandbar_width != -1)
					command_bar.Width = cfg.commandbar_width;
				command_bar.Visible = cfg.commandbar_visible;
			}
			catch {}
			#endregion
			#region ---------- Connect the active extensions ----------

			foreach(SmartHelpExtension ext in (ArrayList)Globals.extensions.Clone())
				try
				{
					SmartHelpExtension.BroadcastUserNotificationSt(MSG_EXTENSION_CONNECTING, ext);
					ext.OnConnection(connectMode);
					SmartHelpExtension.BroadcastUserNotificationSt(MSG_EXTENSION_CONNECTED, ext);
				}
				catch
				{
					// As the enabled setter does: disconnect it and make it inactive.
					lock(Globals.extensions)
						Globals.extensions.Remove(ext);
					try
					{
						SmartHelpExtension.BroadcastUserNotificationSt(MSG_EXTENSION_DISCONNECTING, ext);
						ext.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed);
						SmartHelpExtension.BroadcastUserNotificationSt(MSG_EXTENSION_DISCONNECTED, ext);
					}
					catch {}
					lock(Globals.inactive_extensions)
						Globals.inactive_extensions.Add(ext);
				}
			#endregion

			solution_events = Globals.app.Events.SolutionEvents;
			solution_events.Renamed += new _dispSolutionEvents_RenamedEventHandler(OnSolutionRenamed);
			run_state = 0;
			SmartHelpExtension.BroadcastUserNotificationSt(MSG_STARTUP_FINISHED);
		}

		/// <summary>Disconnect the extensions and store the command bar</summary>
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
			if(!connected)
				return;
			run_state = 3;
			SmartHelpExtension.BroadcastUserNotificationSt(MSG_SHUTDOWN_BEGAN);
			if(solution_events != null)
				solution_events.Renamed -= new _dispSolutionEvents_RenamedEventHandler(OnSolutionRenamed);
			solution_events = null;

			// In reverse order, so the Options extension, which stores the settings of each one
			// disconnecting, goes last.
			ArrayList active = (ArrayList)Globals.extensions.Clone();
			for(int i = active.Count - 1; i >= 0; i--)
			{
				SmartHelpExtension ext = (SmartHelpExtension)active[i];
				lock(Globals.extensions)
					Globals.extensions.Remove(ext);
				try
				{
					SmartHelpExtension.BroadcastUserNotificationSt(MSG_EXTENSION_DISCONNECTING, ext);
					ext.OnDisconnection(disconnectMode);
					SmartHelpExtension.BroadcastUserNotificationSt(MSG_EXTENSION_DISCONNECTED, ext);
				}
				catch {}
			}
			lock(Globals.inactive_extensions)
				Globals.inactive_extensions.Clear();
			lock(Globals.failed_extensions)
				Globals.failed_extensions.Clear();
			lock(SmartHelpExtension.commands)
				SmartHelpExtension.commands.Clear();

			if(command_bar != null)
				try
				{
					SmartHelpConfig cfg = new SmartHelpConfig();
					RegistryStore.Restore(cfg);
					cfg.commandbar_visible = command_bar.Visible;
					cfg.commandbar_position = command_bar.Position;
					cfg.commandbar_row_index = command_bar.RowIndex;
					cfg.commandbar_top = command_bar.Top;
					cfg.commandbar_left = command_bar.Left;
					cfg.commandbar_width = command_bar.Width;
					RegistryStore.Store(cfg);
					Globals.app.Commands.RemoveCommandBar(command_bar);
				}
				catch {}
			command_bar = null;
			WriteGlobalConfig();
			connected = false;
		}

		//---------------------------------------------------------------------------
		// Persistent Config
		//---------------------------------------------------------------------------

		private static readonly Hashtable cache_GetResourceName = new Hashtable();
		private static readonly Hashtable cache_GetFullResourceName = new Hashtable();
		private static readonly Hashtable manifest_resource_names_cache = new Hashtable();

		/// <summary>Extracts the resource name simple from "$namespace.class.resource_file"</summary>
		/// <returns>The resource name</returns>
		public static string GetResourceName(Assembly assembly, string resource_name)
		{
			if(assembly == null)
				assembly = Assembly.GetExecutingAssembly();
			if(resource_name.StartsWith("..."))
			{
				string full_resource_name = assembly.FullName + "$" + resource_name;
				if(cache_GetResourceName.ContainsKey(full_resource_name))
					resource_name = (string)cache_GetResourceName[full_resource_name];
				else
				{
					string short_name = resource_name.Substring(2);
					foreach(string resource in GetManifestResourceNames(assembly))
						if(resource.EndsWith(short_name))
						{
							resource_name = resource.Substring(resource.IndexOf('.') + 1);
							cache_GetResourceName[full_resource_name] = resource_name;
							return resource_name;
						}
					MessageBox.Show("Resource '" + resource_name + "' not found...");
				}
			}
			return resource_name;
		}

		/// <summary>Extracts the resource name full from "$namespace.class.resource_file"</summary>
		/// <returns>The resource name</returns>
		public static string GetFullResourceName(Assembly assembly, string resource_name)
		{
			if(assembly == null)
				assembly = Assembly.GetExecutingAssembly();
			if(resource_name.StartsWith("..."))
			{
				string full_resource_name = assembly.FullName + "$" + resource_name;
				if(cache_GetFullResourceName.ContainsKey(full_resource_name))
					resource_name = (string)cache_GetFullResourceName[full_resource_name];
				else
				{
					string short_name = resource_name.Substring(2);
					foreach(string resource in GetManifestResourceNames(assembly))
						if(resource.EndsWith(short_name))
						{
							cache_GetFullResourceName[full_resource_name] = resource;
							resource_name = resource;
							break;
						}
				}
			}
			return resource_name;
		}

		/// <summary>Get the assembly's resource names, cache the result</summary>
		/// <returns>The resource names</returns>
		public static string[] GetManifestResourceNames(Assembly assembly)
		{
			if(assembly == null)
				assembly = Assembly.GetExecutingAssembly();
			object ret;
			if(!myHashtable.Get(manifest_resource_names_cache, assembly, out ret))
			{
				ret = assembly.GetManifestResourceNames();
				manifest_resource_names_cache[assembly] = ret;
			}
			return (string[])ret;
		}

		/// <summary>Load a bitmap from the resource</summary>
		/// <returns>The bitmap</returns>
		public static Bitmap LoadBitmap(Assembly assembly, string resource_name)
		{
			if(assembly == null)
				assembly = Assembly.GetExecutingAssembly();
			resource_name = GetFullResourceName(assembly, resource_name);
			return new Bitmap(assembly.GetManifestResourceStream(resource_name));
		}

		/// <summary>Store the inactive extensions into the registry</summary>
		public static void SaveDisabledExtensionsList()
		{
			ArrayList lst;
			#region ---------- Copy disabled extensions name into lst ----------

			lock(Globals.inactive_extensions)
			{
				lst = new ArrayList(Globals.inactive_extensions.Count);
				foreach(SmartHelpExtension ext in Globals.inactive_extensions)
					lst.Add(ext.GetType().Name);
			}
			#endregion
			#region ---------- Store it in the registry ----------

			SmartHelpConfig cfg = new SmartHelpConfig();
			RegistryStore.Restore(cfg);
			cfg.disabled_extensions = lst.ToArray(typeof(string)) as string[];
			RegistryStore.Store(cfg);
			#endregion
		}

		public static RegistryKey GetSmartHelpRegKeyCU()
		{
			return Registry.CurrentUser.OpenSubKey(Globals.app.RegistryRoot + @"\AddIns\SmartHelp3", true);
		}
		public static RegistryKey GetSmartHelpRegKeyLM()
		{
			return Registry.LocalMachine.OpenSubKey(Globals.app.RegistryRoot + @"\AddIns\SmartHelp3", true);
		}
		public static RegistryKey GetSmartHelpRegKey()
		{
			RegistryKey key = GetSmartHelpRegKeyCU();
			if(key == null)
				key = GetSmartHelpRegKeyLM();
			if(key == null)
				throw new Exception("SmartHelp regkey cannot be found!");
			return key;
		}

		internal sealed class SmartHelpConfig
		{
			[SaveInRegistry] public string[] disabled_extensions;
			[SaveInRegistry] public bool commandbar_visible = true;
			[SaveInRegistry] public Microsoft.VisualStudio.CommandBars.MsoBarPosition commandbar_position = Microsoft.VisualStudio.CommandBars.MsoBarPosition.msoBarTop;
			[SaveInRegistry] public int commandbar_row_index = -1;
			[SaveInRegistry] public int commandbar_top = -1;
			[SaveInRegistry] public int commandbar_left = -1;
			[SaveInRegistry] public int commandbar_width = -1;

			public SmartHelpConfig()
			{
				disabled_extensions = new string[0];
			}
		}

		//-------------------------------------------
		// IPersistent
		//-------------------------------------------

		private void OnSolutionRenamed(string old_name)
		{
			try
			{
			#region ---------- Copy/rename external data ----------
			try
			{
				if(File.Exists(GetSaveFile(old_name)))
					File.Copy(GetSaveFile(old_name), GetSaveFile(), true);
			}
			catch(Exception e)
			{
				MessageBox.Show( ".SmartHelp file copying failed with following message:\n\n" + e.ToString() );
			}
			#endregion
			}
			catch
			{}
		}
		public static string GetSaveFile()
		{
			if(!Globals.app.Solution.IsOpen)
				throw new Exception("Solution not opened.");
			return GetSaveFile(Globals.app.Solution.FullName);
		}
		private static string GetSaveFile(string filename)
		{
			string save_file = Path.ChangeExtension(filename, ".SmartHelp");
			// we put in in case we have no data but just want to force removal of data.
			Globals.save_files[save_file] = save_file;
			return save_file;
		}

		//-------------------------------------------
		//-------------------------------------------

		[Serializable] internal sealed class SaveFile_GlobalConfig_1 : Chunk
		{
			public Hashtable save_files;
			private SaveFile_GlobalConfig_1()
			{
				save_files = new myCIHashtable();
			}
			public SaveFile_GlobalConfig_1(Hashtable sf)
			{
				save_files = sf;
			}
		}

		public static string GetGlobalConfigFile()
		{
			return Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".data");
		}
		private static void WriteGlobalConfig()
		{
			using(SaveFile f = new SaveFile())
			{
				Hashtable save_files = ((SaveFile_GlobalConfig_1)f.GetChunk(typeof(SaveFile_GlobalConfig_1))).save_files;
				foreach(DictionaryEntry e in Globals.save_files)
					save_files[e.Key] = e.Value;
			}
		}
		private static void ReadGlobalConfig()
		{
			using(SaveFile f = new SaveFile(true))
				foreach(DictionaryEntry e in ((SaveFile_GlobalConfig_1)f.GetChunk(typeof(SaveFile_GlobalConfig_1))).save_files)
					Globals.save_files[e.Key] = e.Value;
		}

		//-------------------------------------------
		// SmartHelp path
		//-------------------------------------------

		private sealed class ExtensionSorter : IComparer
		{
			public int Compare(object _x, object _y)
			{
				Tuple3 x = (Tuple3)_x;
				Tuple3 y = (Tuple3)_y;
				int v = ((InitPriorityAttribute)x.first).CompareTo(y.first);
				if(v == 0)
					v = ((Type)x.third).Name.CompareTo(((Type)y.third).Name);
				return v;
			}
		}

		public static string[] GetSHPaths()
		{
			string[] lst = null;
			if(lst == null)
				GetSHPaths_release(ref lst);
			if(lst == null)
				GetSHPaths_debug(ref lst);
			if(lst == null)
				throw new Exception("GetSHPath: internal error.");
			return lst;
		}

		[Conditional("RELEASE")] private static void GetSHPaths_release(ref string[] paths) { paths = new string[] { Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) }; }
		[Conditional("DEBUG")] private static void GetSHPaths_debug(ref string[] paths) { paths = new string[] { Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"..\..\Commercial Extensions\bin\Debug\"))
																										, Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"..\..\Sourceless Extensions\bin\Debug\")) }; }
	}
}
