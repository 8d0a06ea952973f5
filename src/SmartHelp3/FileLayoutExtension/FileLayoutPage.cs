/*
 * An options page with a refresh-period trackbar and two checkboxes. Each is tied to a setting
 * through its MapTo name. Any change calls Modified. The label beside the trackbar is rebuilt from
 * its millisecond value.
 */
namespace SmartHelp3.FileLayoutExtension 
{
	using System;
	using System.Windows.Forms;
	using Console = System.Diagnostics.Debug;

	[OptionsIcon("...FileLayout.bmp")]
	class FileLayoutPage : Options
	{
		private System.Windows.Forms.Label label2;
		[MapTo("FileLayout_dock_refresh")]
		private System.Windows.Forms.TrackBar refresh;
		private System.Windows.Forms.Label refresh_label;
		[MapTo("show_unknown")]
		private System.Windows.Forms.CheckBox show_unknown;
		[MapTo("expand_on_select")]
		private System.Windows.Forms.CheckBox expand_node;
		private System.Windows.Forms.ToolTip tooltip;
		private System.ComponentModel.IContainer components;

		public FileLayoutPage(SmartHelpExtension parent)
			: base(parent)
		{
			InitializeComponent();
			UpdateTrackbarLabel();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.show_unknown = new System.Windows.Forms.CheckBox();
			this.refresh = new System.Windows.Forms.TrackBar();
			this.refresh_label = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.expand_node = new System.Windows.Forms.CheckBox();
			this.tooltip = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.refresh)).BeginInit();
			this.SuspendLayout();
			// 
			// show_unknown
			// 
			this.show_unknown.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.show_unknown.Location = new System.Drawing.Point(8, 80);
			this.show_unknown.Name = "show_unknown";
			this.show_unknown.Size = new System.Drawing.Size(180, 24);
			this.show_unknown.TabIndex = 3;
			this.show_unknown.Text = "Show &unknown elements";
			this.tooltip.SetToolTip(this.show_unknown,
									"Unrecognized class elements will also appear in the FileLayout\'s tree.");
			this.show_unknown.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// refresh
			// 
			this.refresh.Anchor =
				((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));

			this.refresh.LargeChange = 1000;
			this.refresh.Location = new System.Drawing.Point(20, 32);
			this.refresh.Maximum = 10000;
			this.refresh.Minimum = 250;
			this.refresh.Name = "refresh";
			this.refresh.Size = new System.Drawing.Size(152, 45);
			this.refresh.SmallChange = 250;
			this.refresh.TabIndex = 1;
			this.refresh.TickFrequency = 1000;
			this.refresh.Value = 750;
			this.refresh.Scroll += new System.EventHandler(this.trackbar_Scroll);
			// 
			// refresh_label
			// 
			this.refresh_label.Anchor =
				((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.refresh_label.Location = new System.Drawing.Point(172, 32);
			this.refresh_label.Name = "refresh_label";
			this.refresh_label.Size = new System.Drawing.Size(112, 23);
			this.refresh_label.TabIndex = 2;
			this.refresh_label.Text = "every 1 minute";
			this.refresh_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 4);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(112, 23);
			this.label2.TabIndex = 0;
			this.label2.Text = "Refresh period:";

			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// expand_node
			// 
			this.expand_node.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.expand_node.Location = new System.Drawing.Point(8, 104);
			this.expand_node.Name = "expand_node";
			this.expand_node.Size = new System.Drawing.Size(280, 24);
			this.expand_node.TabIndex = 4;
			this.expand_node.Text = "&Expand a node rather than select an object";
			this.tooltip.SetToolTip(this.expand_node,
									"If checked, clicking on a node that has children will open it rather than selecting it.");
			this.expand_node.CheckedChanged += new System.EventHandler(this.Modified);
            
			// 
			// FileLayoutPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[]
				{
					this.refresh_label,
					this.show_unknown,
					this.label2,
					this.refresh,
					this.expand_node,
					
				});
			this.Name = "FileLayoutPage";
			this.Size = new System.Drawing.Size(292, 132);
			((System.ComponentModel.ISupportInitialize)(this.refresh)).EndInit();
			this.ResumeLayout(false);

		}

		public override string ToString()
		{
			return "File layout";
		}

		private void trackbar_Scroll(object sender, System.EventArgs e)
		{
			UpdateTrackbarLabel();
			Modified();
		}

		private void UpdateTrackbarLabel()
		{
			// Whole seconds read as seconds; for example, 2000 gives "every 2 seconds" and 1000
			// gives "every 1 second". Other values stay in milliseconds, so 750 gives "every
			// 750ms".
			if(refresh.Value % 1000 == 0)
				refresh_label.Text = "every " + (refresh.Value / 1000) + " second" + (refresh.Value == 1000 ? "" : "s");
			else
				refresh_label.Text = "every " + refresh.Value + "ms";
		}

		/// <summary>
		/// Only the label is recomputed, from whatever refresh.Value holds at the time.
		/// </summary>
		protected internal override void SuckConfig()
		{
			UpdateTrackbarLabel();
		}
	}
}
