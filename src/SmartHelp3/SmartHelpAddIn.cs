/*
 * Connects the add-in to the Visual Studio automation host. Connect creates the SmartHelp engine
 * and publishes it, the host's DTE and the AddIn object through Globals. It then forwards
 * connection, disconnection, QueryStatus and Exec to that engine; the other lifecycle callbacks do
 * nothing. Globals holds product constants, logging switches, references to the extension lists
 * owned by SmartHelpExtension, and tables of window search criteria built from the strings type.
 * ImageListBugWorkaround and AssociatedImage load bitmaps, register them as components of a
 * container, and bind them through an ImageList to buttons or tree views.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using eldanix;
using Extensibility;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;

using SmartHelp3.SpecialExtensions.OptionsExtension;

namespace SmartHelp3
{
	/// <summary>AddIn guid - [D3068865-3445-4B4C-A7C4-CB39AAEA08EE]</summary>
	[Guid("D3068865-3445-4B4C-A7C4-CB39AAEA08EE")]
	[ProgId("SmartHelp3")]
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		/// <summary>
		/// Created once per Connect instance; every forwarding method below goes through it.
		/// </summary>
		readonly SmartHelp sh;

		public Connect()
		{
			// Set at construction, before the host calls OnConnection, so Globals.smarthelp exists
			// before the DTE and AddIn are known.
			Globals.smarthelp = sh = new SmartHelp();
		}

		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			// A null argument leaves the earlier Globals value in place; the engine still receives
			// the raw arguments either way.
			if (application != null)
				Globals.app = (DTE)application;
			if (addInInst != null)
				Globals.addin = (AddIn)addInInst;
			sh.OnConnection(application, connectMode, addInInst, ref custom);
		}

		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
			sh.OnDisconnection(disconnectMode, ref custom);
		}

		public void OnAddInsUpdate(ref Array custom) // Installed/unistalled add-ins?
		{
		}

		public void OnStartupComplete(ref Array custom) // AddIn isLoaded?
		{
		}

		public void OnBeginShutdown(ref Array custom)
		{
		}

		/// <summary>
		/// Both command methods pass their ref arguments straight through, so status, text, output
		/// and handled are whatever the engine writes.
		/// </summary>
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			// report our help-commands
			sh.QueryStatus(commandName, neededText, ref status, ref commandText);
		}

		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			// run our help-commands
			sh.Exec(commandName, executeOption, ref varIn, ref varOut, ref handled);
		}
	}

	[ComVisible(false)]
	public sealed class Globals
	{
		#region constants
		public const string PRODUCT_NAME = "SmartHelp";
		public const string PRODUCT_VERSION = "3.04";
		public const string PRODUCT_COPYRIGHT = "by Alex Sample in 2000-2002";
		public const string PRODUCT_FULLNAME = PRODUCT_NAME + " " + PRODUCT_VERSION;
		public const string command_prefix = "SmartHelp3.";
		#endregion

		#region variables
		/// <summary>
		/// ToLog requires both flags; global_logging starts false, so nothing logs by default even
		/// though logging starts true.
		/// </summary>
		public static bool global_logging = false;
		public static bool logging = true;
		// VisualStudio "Application" Object
		public static DTE app = null;
		// API for an Add-In.
		public static AddIn addin = null;
		// The add-in's, main "engine"
		internal static SmartHelp smarthelp = null;
		// all extensions' groups
		public static readonly ArrayList extensions = SmartHelpExtension.extensions;
		/// <summary>
		/// These readonly fields refer to the same list objects as SmartHelpExtension, so a change
		/// made through either name shows through both.
		/// </summary>
		public static readonly ArrayList inactive_extensions = SmartHelpExtension.inactive_extensions;
		public static readonly ArrayList failed_extensions = SmartHelpExtension.failed_extensions;
		public static readonly JoinedCollections all_extensions = SmartHelpExtension.all_extensions;
		// options
		public static volatile OptionsDialog options = null;
		// saved files
		public static readonly Hashtable save_files = new myCIHashtable();
		#endregion

		#region Visual C++
		/// <summary>
		/// These class-name criteria use the four-argument constructor: no text, exact
		/// case-sensitive class match, hidden windows allowed, current process only.
		/// </summary>
		public static readonly strings[] VC_TOP_LEVEL_CONTAINER = new strings[] {
																					new strings(null, "VBFloatingPalette", TFType.IS, true)
																				};

		public static readonly strings[] VC_CONTENTS_TAB = new strings[] {
																		  new strings("Contents", "GenericPane", TFType.IS, true)
																	  };

		public static readonly strings[] VC_CONTENTS_FILTER = new strings[] {
																				new strings(null, "ComboBox", TFType.IS, true)
																			};

		public static readonly strings[] VC_CONTENTS_TREEVIEW = new strings[] {
																				  new strings(null, "SysTreeView32", TFType.IS, true)
																			  };

		public static readonly strings[] VC_MDI_CLIENT = new strings[] {
																		   new strings(null, "MDIClient", TFType.IS, true)
																	   };

		public static readonly strings[] VC_MDI_CONTAINER = new strings[] {
																			   new strings(null, "EzMdiContainer", TFType.IS, true)
																		   };

		public static readonly strings[] VC_MDI_TABS = new strings[] {
																		 new strings(null, "EzMdiTabOwner", TFType.IS, true)
																	 };


		public static readonly strings[] VC_MDI_TABS_CHILD = new strings[] {
																			   new strings(null, "EzMdiTabs", TFType.IS, true)
																		   };

		public static readonly strings[] VC_IE_SERVER = new strings[] {
																		  new strings(null, "Internet Explorer_Server", TFType.IS, true)
																	  };
		public static readonly strings[] VC_TEXT_EDITOR = new strings[] {
																			new strings(null, "VsTextEditPane", TFType.IS, true)
																		};
		public static readonly strings[] VC_TEXT_EDITOR_PANEL = new strings[] {
																				  new strings(null, "VsEditPane", TFType.IS, true)
																			  };

		public static readonly strings[] VC_OUTPUT_WINDOW = new strings[] {
																			  new strings(null, "OutputWindowClass", TFType.IS, true)
																		  };

		public static readonly strings[] COMBO = new strings[] {
																		 new strings(null, "ComboBox", TFType.IS, true)
																	 };

		/// <summary>
		/// Unlike its neighbours, the fifth argument sets only_visible, so only a completion pane
		/// that is shown matches.
		/// </summary>
		public static readonly strings[] VC_COMPLETOR = new strings[] {
																		  new strings(null, "VsCompletorPane", TFType.IS, true, true)
																	  };

		public static readonly strings[] VC_DOCKING_VIEW = new strings[] {
																			 new strings(null, "DockingView", TFType.IS, true)
																		 };
		#endregion

		#region general
		/// <summary>
		/// The two scrollbar criteria share style mask 0x1 and differ only in the expected value, 1
		/// for vertical and 0 for horizontal; extended styles are left at zero.
		/// </summary>
		public static readonly strings[] SCROLLBAR_VERTICAL = new strings[] { new strings(null, "ScrollBar", TFType.IS, true, false, 0x1, 0x1) };

		public static readonly strings[] SCROLLBAR_HORIZONTAL = new strings[] { new strings(null, "ScrollBar", TFType.IS, true, false, 0x1, 0x0) };

		/// <summary>
		/// Matches by window title prefix, case-insensitively and without the visibility filter;
		/// the last false lifts the current-process restriction so another program's window can
		/// match.
		/// </summary>
		public static readonly strings[] SPY = new strings[] {
																 new strings(
																	 "Microsoft Spy++",
																	 null,
																	 TFType.BEGINS,
																	 false, false, false)
															 };
		/// <summary>
		/// Exact class match restricted to visible windows of the current process.
		/// </summary>
		public static readonly strings[] INSTALLER = new strings[] {
																	  new strings(
																		  null,
																		  "MsiDialogCloseClass",
																		  TFType.IS,
																		  true, true, true)
																  };
		#endregion

		#region erors

		/// <summary>
		/// Error texts reuse the strings type through its one-argument constructor, so only the
		/// text field carries the message here.
		/// </summary>
		[FixedNumber,
		Internal]
		public static readonly strings[] ERROR_VC_NOT_FOUND = new strings[] {
																				new strings("Visual Studio's window not found.\nTry adjusting language strings in SmartHelp Options.")
																			};

		[FixedNumber,
		Internal]
		public static readonly strings[] ERROR_VC_CONTENTS_NOT_FOUND = new strings[] {
																						 new strings("Visual Studio's help contents window not found.\nTry adjusting language strings in SmartHelp Options.")
																					 };
		#endregion
		//
		private Globals()
		{
		}

		/// <summary>
		/// Both the global and the local switch must be on.
		/// </summary>
		public static bool ToLog()
		{
			return global_logging && logging;
		}

		#region Search Engine Related Types
		[ComVisible(false)]
		public enum TFType
		{
			BEGINS,
			ENDS,
			CONTAINS,
			IS
		}

		[ComVisible(false)]
		public class strings : ICloneable
		{
			[ComVisible(false)]
			public sealed class DelayedString
			{
				[ComVisible(false)]
				public delegate string GimmeString();
				[ComVisible(false)]
				enum TYPE
				{
					STRING,
					DELEGATE
				}
				//
				TYPE type;
				string str;
				readonly GimmeString del;

				public DelayedString(string str)
				{
					if (str == null)
						throw new ArgumentNullException("str");
					this.str = str;
					type = TYPE.STRING;
				}
				public DelayedString(GimmeString del)
				{
					if (del == null)
						throw new ArgumentNullException("del");
					this.del = del;
					type = TYPE.DELEGATE;
				}
				public string @string
				{
					get
					{
						switch (type)
						{
						case TYPE.STRING:
							return str;
						case TYPE.DELEGATE:
							// Example: if the delegate returns null and then "Contents", the first
							// read yields a random GUID and the second yields "Contents", which is
							// kept from then on.
							str = del();
							if (str != null)
								type = TYPE.STRING;
							else
								str = Guid.NewGuid().ToString();
							return str;
						}
						// Reached only if type holds a value other than the two defined members.
						throw new Exception();
					}
				}
				public override string ToString()
				{
					return @string;
				}
				/// <summary>
				/// A variable holding a null string goes through this operator and the constructor
				/// throws; a literal null passed as a DelayedString is a plain null reference and
				/// skips the operators, so text can end up null.
				/// </summary>
				public static implicit operator DelayedString(string str)
				{
					return new DelayedString(str);
				}
				public static implicit operator DelayedString(GimmeString del)
				{
					return new DelayedString(del);
				}
				/// <summary>
				/// A null holder converts to null; otherwise the conversion forces evaluation of a
				/// pending delegate.
				/// </summary>
				public static implicit operator string(DelayedString ds)
				{
					if (ds != null)
						return ds.@string;
					return null;
				}

			}

			/// <summary>
			/// Search criterion for one window: text and class name to compare, how text is
			/// matched, flags, and style masks with expected values.
			/// </summary>
			public DelayedString text;
			public string class_name;
			public TFType text_find_type;
			public bool case_sensitive;
			public bool only_visible;
			public bool only_current_process;
			public int style_mask, style_value;
			public int exstyle_mask, exstyle_value;
			// full control over all flags
			public strings(
				DelayedString t,
				string cn,
				TFType tf,
				bool cs,
				bool ov,
				int style_mask,
				int style_value,
				int exstyle_mask,
				int exstyle_value)
			{
				text = t;
				class_name = cn;
				text_find_type = tf;
				case_sensitive = cs;
				only_visible = ov;
				// Every constructor except the one taking cp sets this to true.
				only_current_process = true;
				this.style_mask = style_mask;
				this.style_value = style_value;
				this.exstyle_mask = exstyle_mask;
				this.exstyle_value = exstyle_value;
			}
			// intended use
			public strings(
				DelayedString t,
				string cn,
				TFType tf,
				bool cs,
				bool ov,
				int style_mask,
				int style_value)
			{
				text = t;
				class_name = cn;
				text_find_type = tf;
				case_sensitive = cs;
				only_visible = ov;
				only_current_process = true;
				this.style_mask = style_mask;
				this.style_value = style_value;
				exstyle_mask = exstyle_value = 0;
			}
			// intended use
			public strings(
				DelayedString t,
				string cn,
				TFType tf,
				bool cs,
				bool ov,
				bool cp)
			{
				text = t;
				class_name = cn;
				text_find_type = tf;
				case_sensitive = cs;
				only_visible = ov;
				only_current_process = cp;
				style_mask = style_value = exstyle_mask = exstyle_value = 0;
			}
			// intended use
			public strings(
				DelayedString t,
				string cn,
				TFType tf,
				bool cs,
				bool ov)
			{
				text = t;
				class_name = cn;
				text_find_type = tf;
				case_sensitive = cs;
				only_visible = ov;
				only_current_process = true;
				style_mask = style_value = exstyle_mask = exstyle_value = 0;
			}
			// intended use
			public strings(
				DelayedString t,
				string cn,
				TFType tf,
				bool cs)
			{
				text = t;
				class_name = cn;
				text_find_type = tf;
				case_sensitive = cs;
				only_visible = false;
				only_current_process = true;
				style_mask = style_value = exstyle_mask = exstyle_value = 0;
			}
			// default flags
			public strings(DelayedString t)
			{
				text = t;
				class_name = "";
				text_find_type = TFType.IS;
				case_sensitive = true;
				only_visible = false;
				only_current_process = true;
				style_mask = style_value = exstyle_mask = exstyle_value = 0;
			}
			//
			public object Clone()
			{
				// MemberwiseClone is shallow: the copy shares the same DelayedString, so
				// evaluating it through one copy caches the text for both.
				return MemberwiseClone();
			}
		}

		// field attributes
		[AttributeUsage(AttributeTargets.Field),
		ComVisible(false)]
		public class FixedNumber : Attribute
		{
			// used for specifying numbers that stay the same in various language versions
		}

		[AttributeUsage(AttributeTargets.Field),
		ComVisible(false)]
		public class Internal : Attribute
		{
			// things that don't need to be translated
		}
		#endregion
	}
	[ComVisible(false)]
	public abstract class ImageListBugWorkaround
	{
		/// <summary>
		/// For each image, registers it with the container so that disposing the container disposes
		/// its bitmap, then adds the bitmap to the list with its colour key as the transparent
		/// colour. The matching control is bound only if it is a ButtonBase or a TreeView.
		/// Exceptions are caught per image, so a failure skips only that image.
		/// </summary>
		public static void Fix(System.Windows.Forms.ImageList imagelist, System.ComponentModel.IContainer container, params AssociatedImage[] images)
		{
			// Fix a ImageList bug by putting Image objects on a real container's Components collection
			foreach (AssociatedImage image in images)
				try
				{
					container.Add(image);
					int index = imagelist.Images.Add(image.bitmap, image.colorkey);
					// An index of -1 or a null control leaves the image in the list but bound to
					// nothing.
					if (index != -1 && image.control != null)
					{
						System.Windows.Forms.ButtonBase bb = image.control as System.Windows.Forms.ButtonBase;
						if (bb != null)
						{
							bb.ImageList = imagelist;
							bb.ImageIndex = index;
						}
						else
						{
							System.Windows.Forms.TreeView tv = image.control as System.Windows.Forms.TreeView;
							if (tv != null)
							{
								tv.ImageList = imagelist;
								// On a TreeView this sets the default image for all nodes.
								tv.ImageIndex = index;
							}
						}
					}
				}
				catch { }
		}
	}
	[ComVisible(false)]
	public sealed class AssociatedImage : System.ComponentModel.IComponent
	{
		/// <summary>
		/// Default colour key: pixels of pure green become transparent when the bitmap is added to
		/// an ImageList.
		/// </summary>
		static readonly System.Drawing.Color transparent_green = System.Drawing.Color.FromArgb(0, 255, 0);
		EventHandler disposed;
		public readonly System.Windows.Forms.Control control;
		public System.Drawing.Bitmap bitmap;
		public readonly System.Drawing.Color colorkey;

		public AssociatedImage(System.Windows.Forms.Control control, string resource)
			: this(control, resource, transparent_green)
		{
		}

		public AssociatedImage(System.Windows.Forms.Control control, string resource, System.Drawing.Color colorkey)
		{
			this.control = control;
			this.colorkey = colorkey;
			try
			{
				// A failed load leaves bitmap null instead of letting the constructor throw.
				bitmap = SmartHelp.LoadBitmap(null, resource);
			}
			catch
			{
			}
		}

		#region IComponent Members

		/// <summary>
		/// Raises Disposed for subscribers, then frees the bitmap; a second call raises the event
		/// again but frees nothing, because bitmap was set to null.
		/// </summary>
		public void Dispose()
		{
			if (disposed != null)
				disposed(this, null);
			OnDisposed(this, null);
		}

		private void OnDisposed(object sender, EventArgs e)
		{
			if (bitmap != null)
			{
				bitmap.Dispose();
				bitmap = null;
			}
		}

		/// <summary>
		/// Never sited: the getter returns null and the setter discards the value.
		/// </summary>
		public System.ComponentModel.ISite Site
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public event EventHandler Disposed
		{
			// Synchronized makes add and remove lock on the instance, so concurrent subscriptions
			// don't lose updates to the delegate field.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				disposed += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				disposed -= value;
			}
		}
		#endregion
	}
}
