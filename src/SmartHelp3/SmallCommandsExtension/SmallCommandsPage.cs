/*
 * A settings page for the small commands extension: two editable lists of source and header file
 * extensions for flipping, a trackbar for the grapple search scope in lines, two option
 * checkboxes, and a themes checkbox. SuckConfig copies the extension's flips arrays into the lists
 * and PlantConfig copies them back. Each edit handler changes a list, calls UpdateGUI to keep the
 * Remove buttons in step with the selection, then calls Modified. The themes option is not kept in
 * the extension's settings. It is kept on disk as a manifest file next to the host executable, and
 * the page treats the option as on only when that file is byte-for-byte equal to the embedded
 * resource.
 */
using System;
using System.IO;
using Extensibility;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;
using System.Drawing;
using EnvDTE;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace SmartHelp3.SmallCommandsExtension
{
	/// <summary>
	/// Trimmed and then case insensitively string compare.
	/// </summary>
	[ComVisible(false)]
	public class TrimmedStringCompare : IComparer
	{
		/// <summary>
		/// Both arguments must be non-null strings, otherwise the cast or Trim throws. For example,
		/// " .H" and ".h" compare as equal.
		/// </summary>
		public int Compare(object x, object y)
		{
			string xs = ((string)x).Trim();
			string ys = ((string)y).Trim();
			
			// CaseInsensitiveComparer.Default folds case using the current thread's culture.
			return CaseInsensitiveComparer.Default.Compare(xs, ys);
		}
	}	

	[OptionsIcon("...SmallCommands.bmp")]
	internal class SmallCommandsPage : Options
	{
		#region Private vars

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Only three fields carry MapTo; the extension lists are copied by hand in SuckConfig and
		/// PlantConfig, and use_themes is copied by neither.
		/// </summary>
		[MapTo("preserve_ctrl_tab_order")] 
		private System.Windows.Forms.CheckBox preserve_ctrl_tab_order;
		private System.Windows.Forms.ListBox source;
		private System.Windows.Forms.ListBox header;
		private System.Windows.Forms.Button source_add;
		private System.Windows.Forms.Button source_remove;
		private System.Windows.Forms.Button source_defaults;
		private System.Windows.Forms.Button header_defaults;
		private System.Windows.Forms.Button header_add;
		private System.Windows.Forms.Button header_remove;
		private System.Windows.Forms.Label grapple_label;
		[MapTo("grapple_threshold")] 
		private System.Windows.Forms.TrackBar grapple;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private eldanix.mySplitter splitter;
		[MapTo("capitalize_guid")] 
		private System.Windows.Forms.CheckBox capitalize_guid;
		private System.Windows.Forms.CheckBox use_themes;
		private System.Windows.Forms.Label use_themes_label;
		private System.Windows.Forms.ToolTip tooltip;
		private System.ComponentModel.IContainer components;

		#endregion

		/// <summary>
		/// UpdateTrackbarLabel runs here because the designer sets grapple.Value to 1000 but leaves
		/// the label on its placeholder text.
		/// </summary>
		public SmallCommandsPage(SmartHelpExtension parent) : base(parent)
		{
			InitializeComponent();

			UpdateTrackbarLabel();

			// Setting Checked here fires use_themes_CheckedChanged, which plants or removes the
			// manifest to match the state it just read, and shows the restart label; the next line
			// hides it again.
			use_themes.Checked = IsManifestPresent();
			// The box is disabled when uxtheme.dll is missing or themes are off, since a manifest
			// has no effect then.
			use_themes.Enabled = IsThemeActive();
			use_themes_label.Visible = false;
		}

		/// <summary>
		/// components owns the tooltip, because the ToolTip was built with this container, so
		/// disposing it releases the tooltip too.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#region Interface Helpers
		/// <summary>
		/// Adding items fires no selection handler, so the trackbar label and Remove buttons are
		/// refreshed explicitly at the end.
		/// </summary>
		protected internal override void SuckConfig()
		{		
			// The cast throws InvalidCastException if the page was built for any other extension
			// type.
			SmallCommands ext = (SmallCommands) this.ext;

			// Items are appended to whatever the lists already hold, so they are expected to be
			// empty when this runs.
			foreach(string a in ext.flips[0])
				this.source.Items.Add(a);

			foreach(string a in ext.flips[1])
				this.header.Items.Add(a);
	
			UpdateTrackbarLabel();
			UpdateGUI();
		}

		/// <summary>
		/// Duplicates are kept, since neither this method nor the add and modify handlers check for
		/// them.
		/// </summary>
		protected internal override void PlantConfig()
		{
			SmallCommands ext = (SmallCommands) this.ext;
            // One ArrayList is reused for both lists and cleared in between, so header items never
            // mix with source items.
            ArrayList b = new ArrayList();
			
			// ToArray(typeof(string)) would throw on a non-string item; every item added by this
			// page is a string, so the "as" casts below never produce null.
			b.AddRange(source.Items);
			// Index 0 holds the source extensions and index 1 the header ones; each list is copied
			// in display order.
			ext.flips[0] = b.ToArray(typeof(string)) as string[];

            b.Clear();
			b.AddRange(header.Items);
			ext.flips[1] = b.ToArray(typeof(string)) as string[];
		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.preserve_ctrl_tab_order = new System.Windows.Forms.CheckBox();
			this.source = new System.Windows.Forms.ListBox();
			this.header = new System.Windows.Forms.ListBox();
			this.source_add = new System.Windows.Forms.Button();
			this.source_remove = new System.Windows.Forms.Button();
			this.source_defaults = new System.Windows.Forms.Button();
			this.header_defaults = new System.Windows.Forms.Button();
			this.header_add = new System.Windows.Forms.Button();
			this.header_remove = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.splitter = new eldanix.mySplitter();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.grapple_label = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.grapple = new System.Windows.Forms.TrackBar();
			this.capitalize_guid = new System.Windows.Forms.CheckBox();
			this.use_themes = new System.Windows.Forms.CheckBox();
			this.use_themes_label = new System.Windows.Forms.Label();
			this.tooltip = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grapple)).BeginInit();
			this.SuspendLayout();
			// 
			// preserve_ctrl_tab_order
			// 
			this.preserve_ctrl_tab_order.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.preserve_ctrl_tab_order.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.preserve_ctrl_tab_order.Location = new System.Drawing.Point(4, 252);
			this.preserve_ctrl_tab_order.Name = "preserve_ctrl_tab_order";
			this.preserve_ctrl_tab_order.Size = new System.Drawing.Size(320, 24);
			this.preserve_ctrl_tab_order.TabIndex = 4;
			this.preserve_ctrl_tab_order.Text = "&Preserve ctrl-tab order while doing Toggle-help";
			this.preserve_ctrl_tab_order.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// source
			// 
			this.source.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.source.IntegralHeight = false;
			this.source.ItemHeight = 16;
			this.source.Location = new System.Drawing.Point(2, 24);
			this.source.Name = "source";
			this.source.Size = new System.Drawing.Size(186, 101);
			this.source.TabIndex = 1;
			this.source.DoubleClick += new System.EventHandler(this.source_DoubleClick);
			this.source.SelectedIndexChanged += new System.EventHandler(this.source_SelectedIndexChanged);
			// 
			// header
			// 
			this.header.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.header.IntegralHeight = false;
			this.header.ItemHeight = 16;
			this.header.Location = new System.Drawing.Point(0, 24);
			this.header.Name = "header";
			this.header.Size = new System.Drawing.Size(174, 101);
			this.header.TabIndex = 1;
			this.header.DoubleClick += new System.EventHandler(this.header_DoubleClick);
			this.header.SelectedIndexChanged += new System.EventHandler(this.header_SelectedIndexChanged);
			// 
			// source_add
			// 
			this.source_add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.source_add.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.source_add.Location = new System.Drawing.Point(52, 129);
			this.source_add.Name = "source_add";
			this.source_add.Size = new System.Drawing.Size(56, 23);
			this.source_add.TabIndex = 2;
			this.source_add.Text = "&Add";
			this.source_add.Click += new System.EventHandler(this.source_add_Click);
			// 
			// source_remove
			// 
			this.source_remove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.source_remove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.source_remove.Location = new System.Drawing.Point(112, 129);
			this.source_remove.Name = "source_remove";
			this.source_remove.TabIndex = 3;
			this.source_remove.Text = "&Remove";
			this.source_remove.Click += new System.EventHandler(this.source_remove_Click);
			// 
			// source_defaults
			// 
			this.source_defaults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.source_defaults.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.source_defaults.Location = new System.Drawing.Point(112, 153);
			this.source_defaults.Name = "source_defaults";
			this.source_defaults.TabIndex = 4;
			this.source_defaults.Text = "&Defaults";
			this.source_defaults.Click += new System.EventHandler(this.source_defaults_Click);
			// 
			// header_defaults
			// 
			this.header_defaults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.header_defaults.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.header_defaults.Location = new System.Drawing.Point(100, 153);
			this.header_defaults.Name = "header_defaults";
			this.header_defaults.TabIndex = 4;
			this.header_defaults.Text = "De&faults";
			this.header_defaults.Click += new System.EventHandler(this.header_defaults_Click);
			// 
			// header_add
			// 
			this.header_add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.header_add.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.header_add.Location = new System.Drawing.Point(40, 129);
			this.header_add.Name = "header_add";
			this.header_add.Size = new System.Drawing.Size(56, 24);
			this.header_add.TabIndex = 2;
			this.header_add.Text = "A&dd";
			this.header_add.Click += new System.EventHandler(this.header_add_Click);
			// 
			// header_remove
			// 
			this.header_remove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.header_remove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.header_remove.Location = new System.Drawing.Point(100, 129);
			this.header_remove.Name = "header_remove";
			this.header_remove.Size = new System.Drawing.Size(75, 24);
			this.header_remove.TabIndex = 3;
			this.header_remove.Text = "R&emove";
			this.header_remove.Click += new System.EventHandler(this.header_remove_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.panel2,
																				   this.splitter,
																				   this.panel1});
			this.groupBox1.Location = new System.Drawing.Point(4, 4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(376, 196);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Flip header";
			// 
			// panel2
			// 
			this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.header_remove,
																				 this.label2,
																				 this.header_add,
																				 this.header_defaults,
																				 this.header});
			this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel2.Location = new System.Drawing.Point(197, 16);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(176, 177);
			this.panel2.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(156, 23);
			this.label2.TabIndex = 0;
			this.label2.Text = "Header files extensions:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// splitter
			// 
			this.splitter.Enabled = false;
			this.splitter.Factor = 0.5F;
			this.splitter.Location = new System.Drawing.Point(191, 16);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(6, 177);
			this.splitter.TabIndex = 0;
			this.splitter.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.source_defaults,
																				 this.source_remove,
																				 this.source_add,
																				 this.source,
																				 this.label1});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Location = new System.Drawing.Point(3, 16);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(188, 177);
			this.panel1.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(156, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Source files extensions:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// grapple_label
			// 
			this.grapple_label.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.grapple_label.Location = new System.Drawing.Point(284, 204);
			this.grapple_label.Name = "grapple_label";
			this.grapple_label.Size = new System.Drawing.Size(96, 23);
			this.grapple_label.TabIndex = 3;
			this.grapple_label.Text = "xy lines";
			this.grapple_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label3.Location = new System.Drawing.Point(4, 204);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(164, 23);
			this.label3.TabIndex = 1;
			this.label3.Text = "Grapple searching scope:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// grapple
			// 
			this.grapple.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.grapple.LargeChange = 1000;
			this.grapple.Location = new System.Drawing.Point(168, 204);
			this.grapple.Maximum = 50000;
			this.grapple.Minimum = 100;
			this.grapple.Name = "grapple";
			this.grapple.Size = new System.Drawing.Size(116, 45);
			this.grapple.SmallChange = 100;
			this.grapple.TabIndex = 2;
			this.grapple.TickFrequency = 5000;
			this.tooltip.SetToolTip(this.grapple, "You can limit here the searching scope if you have slower PC.");
			this.grapple.Value = 1000;
			this.grapple.Scroll += new System.EventHandler(this.grapple_Scroll);
			// 
			// capitalize_guid
			// 
			this.capitalize_guid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.capitalize_guid.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.capitalize_guid.Location = new System.Drawing.Point(4, 276);
			this.capitalize_guid.Name = "capitalize_guid";
			this.capitalize_guid.Size = new System.Drawing.Size(148, 24);
			this.capitalize_guid.TabIndex = 5;
			this.capitalize_guid.Text = "&Capitalize GUID";
			this.tooltip.SetToolTip(this.capitalize_guid, "Decide about the case of a GUID\'s letters.");
			this.capitalize_guid.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// use_themes
			// 
			this.use_themes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.use_themes.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.use_themes.Location = new System.Drawing.Point(4, 300);
			this.use_themes.Name = "use_themes";
			this.use_themes.Size = new System.Drawing.Size(156, 24);
			this.use_themes.TabIndex = 6;
			this.use_themes.Text = "Use &themes in VS.NET";
			this.tooltip.SetToolTip(this.use_themes, "Turn on themes inside VS.NET by planting a manifest file.");
			this.use_themes.CheckedChanged += new System.EventHandler(this.use_themes_CheckedChanged);
			// 
			// use_themes_label
			// 
			this.use_themes_label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.use_themes_label.Location = new System.Drawing.Point(164, 296);
			this.use_themes_label.Name = "use_themes_label";
			this.use_themes_label.Size = new System.Drawing.Size(220, 32);
			this.use_themes_label.TabIndex = 7;
			this.use_themes_label.Text = "For option to take the effect, VS.NET has to be restarted";
			this.use_themes_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.use_themes_label.Visible = false;
			// 
			// SmallCommandsPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.use_themes_label,
																		  this.grapple_label,
																		  this.label3,
																		  this.grapple,
																		  this.groupBox1,
																		  this.preserve_ctrl_tab_order,
																		  this.capitalize_guid,
																		  this.use_themes});
			this.Name = "SmallCommandsPage";
			this.Size = new System.Drawing.Size(384, 332);
			this.groupBox1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grapple)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion


		public override string ToString()
		{
			return "Small commands";
		}

		#region Event Handlers
		/// <summary>
		/// A selection change only re-evaluates which Remove buttons are enabled.
		/// </summary>
		private void source_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateGUI();
		}

		/// <summary>
		/// The entry is kept only when EnterString.Show returns true, and then s holds the text the
		/// user entered.
		/// </summary>
		private void source_add_Click(object sender, System.EventArgs e)
		{
			string s = "";
			if(EnterString.Show("Add extension", "Enter new source file extension:", ref s))
			{
				// Surrounding whitespace is dropped, and blank input is ignored without marking
				// the page modified.
				s = s.Trim();
				if(s.Length > 0)
				{
					source.Items.Add(s);
					UpdateGUI();
					Modified();
				}
			}
		}

		/// <summary>
		/// The SelectedIndex check makes a click with nothing selected do nothing and leave the
		/// page unmodified.
		/// </summary>
		private void source_remove_Click(object sender, System.EventArgs e)
		{
			if(source.SelectedIndex != -1)
			{
				source.Items.RemoveAt(source.SelectedIndex);
				UpdateGUI();
				Modified();
			}
		}

		/// <summary>
		/// Defaults discards every user entry and refills the list from the static
		/// default_source_extensions, in that array's order.
		/// </summary>
		private void source_defaults_Click(object sender, System.EventArgs e)
		{
			source.Items.Clear();
			foreach(string a in SmallCommands.default_source_extensions)
				source.Items.Add(a);
			UpdateGUI();
			Modified();
		}


		private void header_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateGUI();
		}

		/// <summary>
		/// Works the same way as source_add_Click, but on the header list.
		/// </summary>
		private void header_add_Click(object sender, System.EventArgs e)
		{
			string s = "";
			if(EnterString.Show("Add extension", "Enter new header file extension:", ref s))
			{
				s = s.Trim();
				if(s.Length > 0)
				{
					header.Items.Add(s);
					UpdateGUI();
					Modified();
				}
			}
		}

		private void header_remove_Click(object sender, System.EventArgs e)
		{
			if(header.SelectedIndex != -1)
			{
				header.Items.RemoveAt(header.SelectedIndex);
				UpdateGUI();
				Modified();
			}
		}

		private void header_defaults_Click(object sender, System.EventArgs e)
		{
			header.Items.Clear();
			foreach(string a in SmallCommands.default_header_extensions)
				header.Items.Add(a);
			UpdateGUI();
			Modified();
		}

		/// <summary>
		/// Scroll fires only when the user moves the trackbar; values set in code must refresh the
		/// label themselves, as the constructor and SuckConfig do.
		/// </summary>
		private void grapple_Scroll(object sender, System.EventArgs e)
		{
			UpdateTrackbarLabel();
			Modified();
		}
		#endregion

		private void UpdateTrackbarLabel()
		{
			// For example, a trackbar value of 1000 shows "1000 lines"; the range is 100 to 50000.
			grapple_label.Text = grapple.Value.ToString() + " lines";
		}

		/// <summary>
		/// A double-click with nothing selected does nothing, and blanking the text keeps the old
		/// entry, because empty input is ignored after Trim.
		/// </summary>
		private void source_DoubleClick(object sender, System.EventArgs e)
		{
			if(source.SelectedItem != null)
			{
				string s = (string) source.SelectedItem;
				if(EnterString.Show("Modify extension", "Modify source file extension:", ref s))
				{
					s = s.Trim();
					if(s.Length > 0)
					{
						// Removing and inserting at the same index keeps the edited extension in
						// its original position.
						int selected = source.SelectedIndex;
						source.Items.RemoveAt(selected);
						source.Items.Insert(selected, s);
						UpdateGUI();
						Modified();
					}
				}
			}
		}

		/// <summary>
		/// Works the same way as source_DoubleClick, but on the header list.
		/// </summary>
		private void header_DoubleClick(object sender, System.EventArgs e)
		{
			if(header.SelectedItem != null)
			{
				string s = (string) header.SelectedItem;
				if(EnterString.Show("Modify extension", "Modify header file extension:", ref s))
				{
					s = s.Trim();
					if(s.Length > 0)
					{
						int selected = header.SelectedIndex;
						header.Items.RemoveAt(selected);
						header.Items.Insert(selected, s);
						UpdateGUI();
						Modified();
					}
				}
			}
		}

		private void UpdateGUI()
		{
			// Remove stays disabled while nothing is selected, which matches the SelectedIndex
			// guard in the click handlers.
			source_remove.Enabled = !(source.SelectedItem == null);
			header_remove.Enabled = !(header.SelectedItem == null);
		}

		private void use_themes_CheckedChanged(object sender, System.EventArgs e)
		{
			// The argument is inverted: checking the box plants the manifest, unchecking removes
			// it. The change only applies after a restart, hence the label. When the manifest
			// can't be written or removed, the box goes back to what is on disk and the label
			// stays as it was.
			bool label = use_themes_label.Visible;
			PlantManifest(!use_themes.Checked);
			use_themes_label.Visible = true;
			// For example, if writing fails after the box is checked, the manifest is absent, so
			// Checked is set back to false. That assignment re-enters this handler, which calls
			// PlantManifest(true) and stops because the box and the disk then agree. The outer
			// call then restores the label it saved.
			if(use_themes.Checked != IsManifestPresent())
			{
				use_themes.Checked = !use_themes.Checked;
				use_themes_label.Visible = label;
			}
		}

		/// <summary>
		/// Returns false on any exception, when the file is missing, or when the file differs from
		/// the resource in length or bytes.
		/// </summary>
		private static bool IsManifestPresent()
		{
			try
			{
				// The manifest sits beside the editor executable, named after its full path plus
				// ".manifest", so Windows picks it up on the next start.
				string path = Globals.app.FullName.Trim() + ".manifest";
				if(File.Exists(path))
				{
					using(FileStream fstream = File.OpenRead(path))
					{
						using(Stream rstream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SmartHelp3.Extensions.SmallCommands.devenv.exe.manifest"))
						{
							// different sizes == different themes
							if(fstream.Length == rstream.Length)
							{
								byte[] fdata = new byte[fstream.Length];
								fstream.Read(fdata, 0, (int) fstream.Length);
								
								byte[] rdata = new byte[rstream.Length];
								rstream.Read(rdata, 0, (int) rstream.Length);
								
								// lets compare 'em...
								if(eldanix.Utils.AreArraysEqual(fdata, rdata))
									return true;
							}
						}			
					}
				}
			}
			catch {}

			return false;
		}

		/// <summary>
		/// remove=true deletes the file. remove=false writes the embedded resource unless an
		/// identical file is already there. Errors are swallowed, so callers learn the outcome by
		/// calling IsManifestPresent again.
		/// </summary>
		private static void PlantManifest(bool remove)
		{
			try
			{
				// The path is built the same way as in IsManifestPresent, so both methods act on
				// the same file.
				string path = Globals.app.FullName.Trim() + ".manifest";

				if(!remove)
				{
					// A manifest that already matches the embedded resource is left untouched.
					if(!IsManifestPresent())
					{
						// Any other existing manifest is deleted first, and File.Create below
						// overwrites whatever remains.
						PlantManifest(true);

						using(Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("SmartHelp3.Extensions.SmallCommands.devenv.exe.manifest"))
						{
							byte[] data = new byte[s.Length];
							s.Read(data, 0, (int) s.Length);
							using(FileStream fs = File.Create(path))
								fs.Write(data, 0, data.Length);
						}
					}
				}
				else
				{
					if(File.Exists(path))
						File.Delete(path);
				}
			}
			catch {}
		}

		/// <summary>
		/// The entry point is bound by name at the first call; IsThemeActive only makes that call
		/// after uxtheme.dll has loaded.
		/// </summary>
		[DllImport("uxtheme.dll", EntryPoint = "IsThemeActive")]
		static extern bool _IsThemeActive();

		private static bool IsThemeActive()
		{
			// The library is loaded before the P/Invoke call so systems without uxtheme.dll return
			// false instead of throwing DllNotFoundException.
			int lib = eldanix.Win32.LoadLibrary("uxtheme.dll");
			if(lib != 0)
			{
				try
				{
					return _IsThemeActive();
				}
				finally
				{
					// The finally block releases the reference taken by LoadLibrary even if the
					// call throws.
					eldanix.Win32.FreeLibrary(lib);
				}
			}

			return false;
		}
	}
}
