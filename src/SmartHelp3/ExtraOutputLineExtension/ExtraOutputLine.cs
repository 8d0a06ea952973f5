/*
 * Hooks the painting of Visual Studio's output window. OnConnection starts a background thread and
 * routes msenv.dll's calls to user32's BeginPaint and FrameRect through patchedBeginPaint and
 * patchedFrameRect. OnDisconnection removes both hooks and then stops the thread.
 * patchedBeginPaint records in hdcs each device context handed out for an output-window match,
 * together with the tick at which it was seen. The options page shows only a blank label.
 */
using System.Threading;
using System.Drawing;
using eldanix;

using SmartHelp3.APIPatcher;

namespace SmartHelp3.ExtraOutputLineExtension
{
	[Done]
	[Guide("...ExtraOutputLine.html")]
	[Comment("combo_height at first appearance")]
	sealed partial class ExtraOutputLine : SmartHelpExtension
	{
		const int probe_period = 700;
		/// <summary>
		/// Also bounds, in milliseconds, how long OnDisconnection waits for the aborted thread to
		/// end.
		/// </summary>
		const ulong HDC_timeout = 100;

		Thread thread;
		/// <summary>
		/// Maps each output-window device context to the Utils.Ticks value of its latest
		/// BeginPaint; patchedBeginPaint writes it under lock(this), so other users should take the
		/// same lock.
		/// </summary>
		readonly System.Collections.Hashtable hdcs = new System.Collections.Hashtable();

		int combo_height = 0; // 0=Unknown
		

		ExtraOutputLine() {}

		protected internal override void OnConnection(Extensibility.ext_ConnectMode connect_mode)
		{
			thread = new Thread(new ThreadStart(ExtraOutputLine_thread));
			thread.Name = "SmartHelpExtension_ExtraOutputLine";
			thread.Start();

			APIChain.Patch("msenv.dll", "user32.dll", "BeginPaint", new PatchFunction(patchedBeginPaint), 2);
			APIChain.Patch("msenv.dll", "user32.dll", "FrameRect", new PatchFunction(patchedFrameRect), 3);
		}

		protected internal override void OnDisconnection(Extensibility.ext_DisconnectMode remove_mode)
		{
			APIChain.Unpatch("msenv.dll", "user32.dll", "BeginPaint", new PatchFunction(patchedBeginPaint));
			APIChain.Unpatch("msenv.dll", "user32.dll", "FrameRect", new PatchFunction(patchedFrameRect));

			if (thread != null)
			{
				// The thread is aborted rather than signalled, and the join gives up after
				// HDC_timeout ms, so disconnection does not hang on it; clearing the field makes a
				// repeated disconnection skip this block.
				thread.Abort();
				thread.Join((int)HDC_timeout);
				thread = null;
			}
		}

		protected internal override SHCommand[] GetCommands() { return new SHCommand[]{ new SHOnOffCommand("SHExtraOutputLine", "...ExtraOutputLine.bmp", "ExtraOutputLine", "Enable/disable the ExtraOutputLine feature") }; }
		protected internal override Options[] GetOptions	() { return new Options[]	 { new ExtraOutputLinePage(this)									 }; }

		int patchedBeginPaint(Ring ring)
		{
			// The original call runs first and its result is returned unchanged whatever happens
			// here; a zero handle means no paint began, so nothing is recorded.
			int hdc = ring.CallNext();

			// Check if the control affected by this API call is the desired one (compare class names).
			if (hdc != 0 && MSDN.Compare(ring[0], Globals.VC_OUTPUT_WINDOW))
				lock (this)
					hdcs[hdc] = Utils.Ticks;	// Add 'hdc' with current timestamp

			return hdc;
		}

		static readonly System.Collections.Hashtable resized_children = new System.Collections.Hashtable();
	
		/// <summary>
		/// Bundles the output and combo window handles with their rectangles so they travel as one
		/// value; combo_height starts at 0 for unknown and is filled in later.
		/// </summary>
		struct EnumParams
		{
			public readonly int output, combo;
			public RECT output_rect, combo_rect;
			public readonly bool combo_already_resized;
			public int combo_height;
			public int hdwp;

			public EnumParams(int output, int combo, RECT output_rect, RECT combo_rect, bool combo_already_resized, int hdwp)
			{
				this.output = output;
				this.combo = combo;
				this.output_rect = output_rect;
				this.combo_rect = combo_rect;
				this.combo_already_resized = combo_already_resized;
				this.combo_height = 0; // 0=Unknown
				this.hdwp = hdwp;
			}
		}
	}

	[OptionsIcon("...ExtraOutputLine.bmp")]
	class ExtraOutputLinePage : Options
	{
		System.Windows.Forms.Label label1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ExtraOutputLinePage(SmartHelpExtension parent): base(parent)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Generated Code
		// <summary>
		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(352, 104);
			this.label1.TabIndex = 0;
			this.label1.Text = "This page is intentionally left blank.";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// ExtraOutputLinePage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.label1 });
			this.Name = "ExtraOutputLinePage";
			this.Size = new System.Drawing.Size(352, 104);
			this.ResumeLayout(false);

		}
		#endregion
		
		public override string ToString() { return "Extra output line"; }
	}
}
