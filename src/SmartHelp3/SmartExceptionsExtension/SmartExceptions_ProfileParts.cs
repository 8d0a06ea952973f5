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
	}
}
