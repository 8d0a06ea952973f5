/*
 * COM-creatable UserControl that fills itself with one hosted child control. When the assembly is
 * registered for COM, RegisterClass and UnregisterClass adjust this class's registry entry.
 * HostControl attaches the child and sizes it to the host. The SizeChanged handler then keeps the
 * child's size matched to the host.
 */
using System;
using System.Configuration.Install;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using EnvDTE;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace SmartHelp3
{
	[ClassInterface(ClassInterfaceType.AutoDual), ProgId("SmartHelp3.ToolWindowHost"), Guid("182e2ea7-3af5-424c-b4f4-f8eb978f9b48")]
	public class ToolWindowHost : UserControl
	{
		private System.ComponentModel.Container components = null;
		public ToolWindowHost()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
	
		// Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{ 
			Name = "ToolWindowHost";
			Size = new System.Drawing.Size(152, 150);
			SizeChanged += new EventHandler(ToolWindowHost_SizeChanged);
		}
		#endregion

		private Control child;

		[ComRegisterFunction]
		public static void RegisterClass(string key)
		{
			// The key passed in is a full path under HKEY_CLASSES_ROOT; removing that prefix gives
			// a path that Registry.ClassesRoot.OpenSubKey accepts.
			key = key.Replace(@"HKEY_CLASSES_ROOT\", "");
			using (RegistryKey regkey = Registry.ClassesRoot.OpenSubKey(key, true))
			{
				// An empty "Control" subkey marks the COM class as a control. CodeBase records
				// where the executing assembly was loaded from.
				regkey.CreateSubKey("Control").Close();
				using (RegistryKey k = regkey.OpenSubKey("InprocServer32", true))
				{
					k.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
				}
			}
		}
	
		[ComUnregisterFunction]
		public static void UnregisterClass(string key)
		{
			key = key.Replace(@"HKEY_CLASSES_ROOT\", "");
			using (RegistryKey regkey = Registry.ClassesRoot.OpenSubKey(key, true))
			{
				// Passing false means a missing "Control" subkey or "CodeBase" value does not
				// throw.
				regkey.DeleteSubKey("Control", false);
				using (RegistryKey k = regkey.OpenSubKey("InprocServer32", true))
				{
					k.DeleteValue("CodeBase", false);
				}
			}
		}

		public void HostControl(Control control)
		{
			child = control;
			if (child != null)
			{
				child.Parent = this;
				// Places the child at the host's origin and makes it the same size as the host.
				// Passing null only clears the reference, so later resizes touch nothing.
				child.Bounds = new Rectangle(new Point(0, 0), Size);
			}
		}

		private void ToolWindowHost_SizeChanged(object sender, EventArgs e)
		{
			if (child != null)
			{
				// Only the size is updated; the child's position stays at the origin set in
				// HostControl.
				child.Size = Size;
			}
		}
	}
}
