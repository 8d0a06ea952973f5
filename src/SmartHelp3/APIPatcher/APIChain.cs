using System;
using System.Collections;
using System.Runtime.InteropServices;

using eldanix;

namespace SmartHelp3.APIPatcher
{
	/// <summary>
	/// Redirects what one loaded module imports: the slot of its import address table that holds
	/// the function is pointed at a Chain, whose handlers run before the original function.
	/// </summary>
	public sealed class APIChain
	{
		private APIChain() {}

		// "module|imported_dll|function" -> Chain. A chain stays here once made, also after its
		// slot is restored, so a call still running through it keeps a live entry.
		static readonly Hashtable chains = new Hashtable();
		static readonly Hashtable slots = new Hashtable();

		static string Key(string module, string imported_dll, string function)
		{
			return (module + "|" + imported_dll + "|" + function).ToLower();
		}

		/// <summary>
		/// Puts fn in front of the handlers of module's import of function from imported_dll;
		/// argument_count is the number of 32-bit arguments of the function (stdcall).
		/// </summary>
		public static void Patch(string module, string imported_dll, string function, PatchFunction fn, int argument_count)
		{
			lock (chains)
			{
				string key = Key(module, imported_dll, function);
				Chain chain = chains[key] as Chain;
				if (chain == null)
				{
					IntPtr slot = FindImportSlot(module, imported_dll, function);
					chain = new Chain(argument_count, Marshal.ReadInt32(slot));
					chains[key] = chain;
					slots[key] = slot;
				}
				if (chain.Count == 0)
					WriteSlot((IntPtr) slots[key], chain.HookFn.ToInt32());
				chain.Add(fn);
			}
		}

		/// <summary>
		/// Removes the handlers equal to fn (the same method of the same object); with the last
		/// one gone, the import slot gets the original function back.
		/// </summary>
		public static void Unpatch(string module, string imported_dll, string function, PatchFunction fn)
		{
			lock (chains)
			{
				string key = Key(module, imported_dll, function);
				Chain chain = chains[key] as Chain;
				if (chain == null || chain.Count == 0)
					return;
				chain.Remove(fn);
				if (chain.Count == 0)
					WriteSlot((IntPtr) slots[key], chain.original_address);
			}
		}

		/// <summary>
		/// Walks the PE headers of the loaded module to the import descriptor of imported_dll and
		/// returns the address of the slot of its import address table holding function.
		/// </summary>
		static unsafe IntPtr FindImportSlot(string module, string imported_dll, string function)
		{
			uint module_handle = Win32.GetModuleHandle(module);
			if (module_handle == 0)
				throw new ArgumentException(module + " is not loaded.", "module");
			uint imported_handle = Win32.GetModuleHandle(imported_dll);
			int address = imported_handle == 0 ? 0 : Win32.GetProcAddress((int) imported_handle, function);
			if (address == 0)
				throw new ArgumentException(imported_dll + " does not export " + function + ".", "function");

			byte* image = (byte*) module_handle;
			// IMAGE_DOS_HEADER.e_lfanew -> IMAGE_NT_HEADERS32: Signature (4), IMAGE_FILE_HEADER
			// (20), IMAGE_OPTIONAL_HEADER32 whose data directories start at 96; directory 1 is the
			// import table.
			byte* nt_headers = image + *(int*) (image + 0x3C);
			int imports = *(int*) (nt_headers + 4 + 20 + 96 + 1 * 8);
			if (imports != 0)
				// IMAGE_IMPORT_DESCRIPTOR: OriginalFirstThunk, TimeDateStamp, ForwarderChain,
				// Name, FirstThunk (the import address table); a zeroed one ends the list.
				for (int* descriptor = (int*) (image + imports); descriptor[3] != 0; descriptor += 5)
				{
					if (string.Compare(Marshal.PtrToStringAnsi(new IntPtr(image + descriptor[3])), imported_dll, true) != 0)
						continue;
					for (int* slot = (int*) (image + descriptor[4]); *slot != 0; slot++)
						if (*slot == address)
							return new IntPtr(slot);
				}
			throw new ArgumentException(module + " does not import " + function + " from " + imported_dll + ".", "function");
		}

		static unsafe void WriteSlot(IntPtr slot, int value)
		{
			uint old_protect;
			// Executable too: some modules keep their import address table in the code section.
			if (!Win32.VirtualProtect((void*) slot, 4, Win32.PAGE_EXECUTE_READWRITE, out old_protect))
				throw new InvalidOperationException("The import slot cannot be made writable.");
			Marshal.WriteInt32(slot, value);
			Win32.VirtualProtect((void*) slot, 4, old_protect, out old_protect);
		}
	}
}
