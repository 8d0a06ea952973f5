using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SmartHelp3.Tests
{
	/// <summary>What several tests share: folders and files to work on, waiting, dialogs, and reaching internal members.</summary>
	static class Shared
	{
		const BindingFlags any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>A new folder (not the temp folder itself: AutoSave leaves files there alone).</summary>
		public static string NewFolder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sh3-" + Guid.NewGuid().ToString("N"))).FullName;
		}

		public static string Write(string dir, string name, string text)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>Waits up to 5 s for what the add-in's threads do.</summary>
		public static void WaitFor(Func<bool> condition)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(5);
			while (!condition() && DateTime.UtcNow < end)
				System.Threading.Thread.Sleep(20);
			Assert.True(condition());
		}

		/// <summary>Acts on the dialog named so once it shows (during the command's modal loop), then closes it.</summary>
		public static Func<Exception> OnDialog(string name, Action<Form> act)
		{
			Exception failure = new Exception("The " + name + " dialog did not show.");
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == name && f.Visible);
				if (form == null)
					return;
				timer.Dispose();
				failure = null;
				try
				{
					act(form);
				}
				catch (Exception e)
				{
					failure = e;
				}
				if (!form.IsDisposed)
					form.Close();
			};
			timer.Start();
			return () => { timer.Dispose(); return failure; };
		}

		public static object Get(object o, string field) { return o.GetType().GetField(field, any).GetValue(o); }
		public static void Set(object o, string field, object value) { o.GetType().GetField(field, any).SetValue(o, value); }
		public static object Call(object o, string method, params object[] args) { return o.GetType().GetMethod(method, any).Invoke(o, args); }
	}
}
