using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using EnvDTE;
using eldanix;
using SmartHelp3;
using SmartHelp3.APIPatcher;

namespace SmartHelp3.SmartExceptionsExtension {
	sealed partial class SmartExceptions {
		/// <summary>
		/// Both handle and buffer are passed as raw 32-bit integers, so this declaration fits only
		/// a 32-bit process.
		/// </summary>
		[DllImport("ntdll.dll", EntryPoint="NtQueryObject")]
		unsafe extern private static int NtQueryObject(int handle, int type, int buffer_ptr, int buffer_size, int* required_buffer_size);

		private const int ObjectNameInformation= 1;
		private const int REG_DWORD= 4;
		private const int ERROR_SUCCESS= 0;
		private const int ERROR_MORE_DATA= 234;

		/// <summary>
		/// RegQueryValueExA(hKey, lpValueName, lpReserved, lpType, lpData, lpcbData) as the debugger
		/// (sdm2.dll) calls it. Whether it breaks on an exception it reads from the "State" of the
		/// exception's key under AD7Metrics\Exception; while SmartExceptions is enabled that read
		/// answers 0, break whether handled or not, so every exception reaches OnEnterBreakMode,
		/// where the rules decide. The key's name comes from NtQueryObject (a UNICODE_STRING whose
		/// text follows it in the buffer). Every other read goes on to the registry.
		/// </summary>
		private unsafe int patchedRegQueryValueExA(Ring ring) {
			if (ses != null && ses.Enabled && ring[1] != 0 && ring[5] != 0 && Marshal.PtrToStringAnsi(new IntPtr(ring[1])) == "State") {
				const int buffer_size= 1024;
				byte* buffer= stackalloc byte[buffer_size];
				int required;

				if (NtQueryObject(ring[0], ObjectNameInformation, (int)buffer, buffer_size, &required) == 0) {
					string key= new string((char*)*(int*)(buffer + 4), 0, *(ushort*)buffer / 2);

					if (key.ToLower().IndexOf(@"\ad7metrics\exception\") != -1) {
						int* size= (int*)ring[5];

						if (ring[3] != 0)
							*(int*)ring[3]= REG_DWORD;
						if (ring[4] != 0) {
							if (*size < 4) {
								*size= 4;
								return ERROR_MORE_DATA;
							}
							*(int*)ring[4]= 0;
						}
						*size= 4;
						return ERROR_SUCCESS;
					}
				}
			}

			return ring.CallNext();
		}
	}
}
