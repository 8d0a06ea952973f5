/*
 * Base control for plugin settings pages. MapFields uses reflection to copy each MapTo-marked page
 * field to or from a field or property of the owning extension: IN loads settings into the
 * controls and OUT stores control state back. Each MapToAttribute resolves its target on first use
 * and applies its op on read, then reverses it on write. Modified flags the page and tints its
 * tree node on the first edit, unless suppression is on top of modify_disabled. ToString and
 * PageName give the display name.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.InteropServices;

namespace SmartHelp3 {
	/// <summary>
	///  UI-class providing an interface to plugin-configuration.
	/// </summary>
	/// <remarks>
	/// <para>Every plugin-page is a subclass of this class..</para>
	/// 
	/// <list type="bullet">
	/// 
	/// <item><description>
	/// Fields marked with the [MapTo] attribute will be saved in the configuration persistancy.
	/// </description></item>
	/// 
	/// </list>
	/// </remarks>
	[ComVisible(false)]
	public class Options : UserControl {

		/// <summary>
		/// Message names kept as string constants; nothing in this class sends or handles them.
		/// </summary>
		public const string MSG_OPTIONS_PAGE_BEFORE_SELECTED = "OptionsPageBeforeSelected";
		public const string MSG_OPTIONS_PAGE_SELECTED = "OptionsPageSelected";
		public const string MSG_OPTIONS_PAGE_UNSELECTED = "OptionsPageUnselected";
		public const string MSG_OPTIONS_RESTORE = "OptionsRestore";
		public const string MSG_OPTIONS_PAGE_BEFORE = "OptionsPageBefore";
		public const string MSG_OPTIONS_PAGE_AFTER = "OptionsPageAfter";

		public const string MSG_OPTIONS_APPLY_BEFORE = "OptionsApplyBefore";
		public const string MSG_OPTIONS_APPLY_MID = "OptionsApplyMid";
		public const string MSG_OPTIONS_APPLY_AFTER = "OptionsApplyAfter";
		public const string MSG_OPTIONS_APPLY_NOT_MODIFIED = "OptionsApplyNotModified";

		public const string MSG_OPTIONS_STORE_BEFORE = "OptionsStoreBefore";
		public const string MSG_OPTIONS_STORE_AFTER = "OptionsStoreAfter";

		public static readonly Options[] empty = new Options[0];

		internal enum DIRECTION { IN, OUT }

		[ComVisible(false)]
		public enum OP { NOP, NEGATE, ADD_1, SUB_1, TRIM }


		[ComVisible(false)]
		[AttributeUsage(AttributeTargets.Field)]
		public sealed class MapToAttribute : Attribute {

			private readonly string ext_field;
			private readonly OP op;
			/// <summary>
			/// Resolved target, cached after the first lookup and shared by Read, Write and
			/// GetFieldType.
			/// </summary>
			private MemberInfo info;

			#region Attributes-block.

			public MapToAttribute(string ext_field) : this(ext_field, OP.NOP) {
			}

			public MapToAttribute(string ext_field, OP op) {
				this.ext_field = ext_field;
				this.op = op;
			}

			#endregion

			/// <summary>
			/// Looks up a field first, then a property, of any visibility, instance or static. A
			/// hit returns from the try only after the finally check passes, and a miss falls
			/// through to the Field not found exception.
			/// </summary>
			private void FindField(Type type) {
				if (info != null) return;
				try {
					info = type.GetField(ext_field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
					if (info != null) return;
					info = type.GetProperty(ext_field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
					if (info != null) return;
				} finally {
					// A target found without MapTargetAttribute or MapTargetNoSaveAttribute is
					// rejected here, even though the try already returned.
					if (info != null && 
							Attribute.GetCustomAttribute(info, typeof(MapTargetAttribute)) == null && 
							Attribute.GetCustomAttribute(info, typeof(MapTargetNoSaveAttribute)) == null)
						throw new System.Exception("Destination not marked for Map-target.");
				}
				throw new System.Exception("Field not found.");
			}

			internal object Read(SmartHelpExtension ext) {
				FindField(ext.GetType());
				if (info is FieldInfo)
					return PerformOp(((FieldInfo)info).GetValue(ext), false);
				return PerformOp(((PropertyInfo)info).GetValue(ext, null), false);
			}

			internal void Write(SmartHelpExtension ext, object data) {
				FindField(ext.GetType());
				if (info is FieldInfo)
					((FieldInfo)info).SetValue(ext, PerformOp(data, true));
				else
					((PropertyInfo)info).SetValue(ext, PerformOp(data, true), null);
			}

			internal Type GetFieldType(SmartHelpExtension ext) {
				FindField(ext.GetType());
				// Only a field target reports a type; a property gives null, so MapFields' final
				// type-match fallback cannot match it.
				return (!(info is FieldInfo)) ? null : ((FieldInfo)info).FieldType;
			}

			/// <summary>
			/// The op is applied when reading and undone when writing. NEGATE undoes itself (true
			/// to false to true, 5 to -5 to 5), and ADD_1 and SUB_1 turn their sign on writing, so
			/// with ADD_1 a value of 3 reads as 4 and is written back as 3.
			/// </summary>
			private object PerformOp(object value, bool write) {
				switch (op) {
					case OP.NOP:
						return value;
					case OP.NEGATE:
						// An int is negated; any other value is cast to bool, so a value of
						// another type throws.
						return (value is int) ? (object)(-((int)value)) : !((bool)value);
					case OP.ADD_1:
						return ((int)value) + (write ? -1 : 1);
					case OP.SUB_1:
						// With SUB_1, a stored 3 reads as 2 and is written back as 3.
						return ((int)value) - (write ? -1 : 1);
					case OP.TRIM:
						// Trims in both directions; a null string throws.
						return ((string)value).Trim();

				}
				throw new Exception("Illegal OP.");
			}
		}

		/// <summary>
		/// Extension whose settings the page edits; this is null when the page is built by the
		/// parameterless constructor.
		/// </summary>
		public readonly SmartHelpExtension ext;
		
		/// <summary>
		/// Set by the first accepted edit; nothing in this class clears it.
		/// </summary>
		internal bool modified = false;
		protected internal TreeNode node;
		/// <summary>
		/// Holds bools, and only the top one counts: while it is true, Modified ignores edits, so
		/// suppressions can nest by push and pop.
		/// </summary>
		protected Stack modify_disabled = new Stack();

		#region Constructors 

		/// <summary>
		/// IDE-friendly constructor.
		/// </summary>
		public Options(): base() {
		}

		/// <summary>
		/// constructor
		/// </summary>
		public Options(SmartHelpExtension ext) {
			this.ext = ext;
		}

		#endregion


		/// <summary>
		/// A custom suck-methodname to override.
		/// </summary>
		protected internal virtual void SuckConfig() {
		}

		/// <summary>
		/// A custom plant-methodname to override.
		/// </summary>
		protected internal virtual void PlantConfig() {
		}

		/// <summary>
		/// A custom clean-methodname to override.
		/// </summary>
		protected internal virtual void Cleanup(bool canceled) {
		}


		/// <summary>
		/// Walks every instance field of the concrete page type and skips fields without MapTo. A
		/// field's value is matched by control type first, so a CheckBox is handled as a CheckBox
		/// before its declared type is checked. Only after that are bool, string, int and float
		/// fields copied as plain values, and any other field must have exactly the target field's
		/// type.
		/// </summary>
		internal void MapFields(DIRECTION dir) {
			FieldInfo[] info = this.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (FieldInfo i in info) {
				MapToAttribute info2 = Attribute.GetCustomAttribute(i, typeof(MapToAttribute)) as MapToAttribute;
				if (info2 == null) continue;
				switch (dir) {
					case DIRECTION.IN: {
						// special treatment for some controls
						object guifield = i.GetValue(this);
						// Each cast must match the setting after the op: a CheckBox needs a bool,
						// a ScrollBar an int and a mySplitter a float, or the cast throws.
						if (guifield is CheckBox)
							((CheckBox)guifield).Checked = (bool)info2.Read(ext);
						else if (guifield is RadioButton)
							((RadioButton)guifield).Checked = (bool)info2.Read(ext);
						else if (guifield is TextBoxBase)
							((TextBoxBase)guifield).Text = (string)info2.Read(ext);
						else if (guifield is UpDownBase)
							((UpDownBase)guifield).Text = (string)info2.Read(ext);
						else if (guifield is ScrollBar)
							((ScrollBar)guifield).Value = (int)info2.Read(ext);
						else if (guifield is TrackBar)
							((TrackBar)guifield).Value = (int)info2.Read(ext);
						else if (guifield is TabControl)
							((TabControl)guifield).SelectedIndex = (int)info2.Read(ext);
						else if (guifield is ListControl)
							((ListControl)guifield).SelectedIndex = (int)info2.Read(ext);
						else if (guifield is eldanix.mySplitter)
							((eldanix.mySplitter)guifield).Factor = (float)info2.Read(ext);
						// and basic types
						else if (i.FieldType == typeof(bool))
							i.SetValue(this, info2.Read(ext));
						else if (i.FieldType == typeof(string))
							i.SetValue(this, info2.Read(ext));
						else if (i.FieldType == typeof(int))
							i.SetValue(this, info2.Read(ext));
						else if (i.FieldType == typeof(float))
							i.SetValue(this, info2.Read(ext));
						else if (i.FieldType == info2.GetFieldType(ext))
							i.SetValue(this, info2.Read(ext));
						else
							throw new Exception("Illegal map destination.");
						break;
					}
					// Mirror of IN; Write undoes the op before storing.
					case DIRECTION.OUT: {
						// special treatment for some controls
						object guifield = i.GetValue(this);
						if (guifield is CheckBox)
							info2.Write(ext, ((CheckBox)guifield).Checked);
						else if (guifield is RadioButton)
							info2.Write(ext, ((RadioButton)guifield).Checked);
						else if (guifield is TextBoxBase)
							info2.Write(ext, ((TextBoxBase)guifield).Text);
						else if (guifield is UpDownBase)
							info2.Write(ext, ((UpDownBase)guifield).Text);
						else if (guifield is ScrollBar)
							info2.Write(ext, ((ScrollBar)guifield).Value);
						else if (guifield is TrackBar)
							info2.Write(ext, ((TrackBar)guifield).Value);
						else if (guifield is TabControl)
							info2.Write(ext, ((TabControl)guifield).SelectedIndex);
						else if (guifield is ListControl)
							info2.Write(ext, ((ListControl)guifield).SelectedIndex);
						else if (guifield is eldanix.mySplitter)
							info2.Write(ext, ((eldanix.mySplitter)guifield).Factor);
						// and basic types
						else if (i.FieldType == typeof(bool))
							info2.Write(ext, guifield);
						else if (i.FieldType == typeof(string))
							info2.Write(ext, guifield);
						else if (i.FieldType == typeof(int))
							info2.Write(ext, guifield);
						else if (i.FieldType == typeof(float))
							info2.Write(ext, guifield);
						else if (i.FieldType == info2.GetFieldType(ext))
							info2.Write(ext, guifield);
						else
							throw new Exception("Illegal map destination.");
						break;
					}
				}
			}
		}

		/// <summary>
		/// To be called when ever controls are modified.
		/// </summary>
		/// <remarks>
		/// It takes care of marking node's as modified, and other details.
		/// </remarks>
		protected virtual void Modified() {
			// Only the first accepted edit tints the node; later calls stop here.
			if (modified) return;
			if (modify_disabled.Count != 0 && (bool)modify_disabled.Peek()) return;
			if (node == null) return;
			modified = true;
			// Keeps red and scales green and blue by 0.8, so a white tree background of
			// 255,255,255 becomes 255,204,204.
			node.BackColor = System.Drawing.Color.FromArgb(node.TreeView.BackColor.R, (int)(node.TreeView.BackColor.G * 0.8), (int)(node.TreeView.BackColor.B * 0.8));
		}

		#region Initialize-section.
		private void InitializeComponent() {
			// 
			// Options
			// 
			this.Name = "Options";
			this.Size = new System.Drawing.Size(152, 150);
		}
		#endregion

		/// <summary>
		///  callback that calls Modified()
		/// </summary>
		protected void Modified(object sender, EventArgs e) {
			Modified();
		}

		public string PageName {
			get {
				// A subclass that overrides ToString also renames its page here.
				return this.ToString();
			}
		}			

		public override string ToString() {
			string m = this.GetType().Name;
			// Drops a trailing Page, so AutoBracesPage gives AutoBraces while a class named
			// Options stays Options.
			if (m.EndsWith("Page"))
				m = m.Substring(0, m.Length - 4);
			return m;
		}
	}
}
