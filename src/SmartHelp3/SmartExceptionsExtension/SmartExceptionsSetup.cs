/*
 * A user control for setting up how the debugger treats exceptions. The left tree is loaded from
 * the IDE's registry key AD7Metrics\Exception, and each node carries an ExceptionData with a
 * handled and a not-handled state, edited through two combos. The right side is a checked list of
 * ExceptionData2 rules with an editor panel below it. Double-clicking a tree leaf, or choosing Add
 * from its context menu, copies that exception into a new rule and makes it current.
 * UpdateCurrentException pushes the current rule into the editor controls, and the editor's event
 * handlers write changes back and repaint its row. Selection-scoped rules come from
 * SubmitSelectionExceptionsChanges and sit above a separator string at the top of the list.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using EnvDTE;
using System.IO;
using Microsoft.Win32;
using eldanix;


namespace SmartHelp3.SmartExceptionsExtension
{
	/// <summary>
	/// Exceptions setup panel.
	/// </summary>
	internal sealed class SmartExceptionsSetup : System.Windows.Forms.UserControl
	{
		#region The constructor

		// Construct the panel.
		//
		public SmartExceptionsSetup(SmartExceptions parent)
		{
			this.parent = parent;
			// Runs before the splitter factors are applied and before FillExceptions reads
			// unfolded_exceptions, so any value it puts into these fields takes effect on this
			// load.
			RegistryStore.Restore(this);

			InitializeComponent();

			// Copy all exception icons to 'tree' image list.
			//
			ImageListBugWorkaround.Fix( exceptions_imagelist, components,
				new AssociatedImage( exceptions_tree, @"...ExceptionIcons_00_Continue.bmp" ),
				new AssociatedImage( null, @"...ExceptionIcons_01_Break.bmp" ),
				new AssociatedImage( null, @"...ExceptionIcons_02_Parent_Continue.bmp" ),
				new AssociatedImage( null, @"...ExceptionIcons_03_Parent_Break.bmp" ),
				new AssociatedImage( choose_file, @"...ExceptionIcons_04_Ellipsis.bmp" ),
				new AssociatedImage( choose_class, @"...ExceptionIcons_04_Ellipsis.bmp" ),
				new AssociatedImage( choose_function, @"...ExceptionIcons_04_Ellipsis.bmp" ) );

			// Replaces the designer's 0.5 and 0.4 factors with the persisted ones; Cleanup copies
			// the live factors back before storing.
			splitter.Factor = splitter_position;
			mySplitter2.Factor = splitter2_position;
		
			// Fill the 'tree' control with exception names.
			//
			FillExceptions();

			// Setup icons indicating parent's exceptions state.
			//
			SetupIcons();

			// Reset all forms data.
			//
			exceptions_tree_AfterSelect( this, null );
			// With no tree selection, AfterSelect greys out the state combos, and
			// UpdateCurrentException(null) clears and disables the rule editor, wiping the
			// designer's placeholder text in exception_name.
			UpdateCurrentException( null );
		}

		// Dispose the panel.
		//
		protected override void Dispose( bool disposing )
		{
			// components owns the image list and both tooltips, so disposing it releases them
			// together.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		// Cleanup before closing IDE.
		//
		public void Cleanup()
		{
			// Folds are collected first so that Store, called last, writes the current unfolded
			// set along with the splitter factors.
			StoreExceptionFolds();

			splitter_position = splitter.Factor;
			splitter2_position = mySplitter2.Factor;

			RegistryStore.Store( this );
		}

		// Read-write parameter that enables/disables the panel.
		//
		public bool Enabled
		{
			get { return enabled; }
			// This setter only affects panel2, the rule list and editor, so the tree can still be
			// browsed while disabled. Re-running AfterSelect then greys out or restores the state
			// combos to match.
			set
			{
				enabled = value;

				panel2.Enabled = value;

				exceptions_tree_AfterSelect( this, null );
			}
		}

		#endregion

		// Replace (previously stored) exceptions list.
		//
		public ExceptionData2[] ReplaceExceptions( ExceptionData2[] excs )
		{
			// Snapshot of the list as it stands; the separator string becomes a null entry through
			// the 'as' cast. For example, [S1, separator, A] returns [S1, null, A].
			ExceptionData2[] exceptions = new ExceptionData2[ exceptions_list.Items.Count ];
			for( int i = 0; i < exceptions_list.Items.Count; i++ )
				exceptions[ i ] = exceptions_list.Items[ i ] as ExceptionData2;

			// Reference comparison with the shared empty marker: passing it only reads the list,
			// while any other array, even another empty one, clears and reloads.
			if( excs != DONT_REPLACE_EXCEPTIONS )
			{
				UpdateCurrentException( null );

				exceptions_list.Items.Clear();

				// A null array just empties the list, and null entries are skipped, so a returned
				// snapshot can be fed straight back in.
				if( excs != null )
				{
					for( int i = 0; i < excs.Length; i++ )
						if( excs[ i ] != null )
							AddListItem( excs[ i ], false );
				}
			}

			return exceptions;
		}

		// Should DONT_REPLACE_EXCEPTIONS marker be returned by public api.
		//
		public static readonly ExceptionData2[] DONT_REPLACE_EXCEPTIONS = new ExceptionData2[ 0 ];

		// Exception is unchanged (i.e. enabled).
		//
		[ Serializable ] internal class ExceptionData
		{
			public string name;
			public readonly int code;
			/// <summary>
			/// Current editable states; handled_state drives the tree icons.
			/// </summary>
			public STATE handled_state;
			public STATE nonhandled_state;

			/// <summary>
			/// States as loaded from the registry, which ResetExceptionsState restores.
			/// </summary>
			public readonly STATE orig_handled_state;
			public readonly STATE orig_nonhandled_state;

			/// <summary>
			/// Effective states with PARENT resolved through the ancestors, refreshed by each
			/// SetupIcons walk.
			/// </summary>
			public STATE parent_handled_state;
			public STATE parent_nonhandled_state;

			public ExceptionData( string name, int code, int state )
			{
				this.name = name;
				this.code = code;

				// For each of the two states, a CONTINUE bit wins over a PARENT bit, and neither
				// bit means BREAK. For example, 0x0A has both handled bits and gives handled
				// CONTINUE, with not-handled BREAK; 0x04 gives not-handled PARENT.
				if( (state & (int) IN_STATE.HANDLED_CONTINUE) != 0 )
					handled_state = STATE.CONTINUE;
				else if( (state & (int) IN_STATE.HANDLED_PARENT) != 0 )
					handled_state = STATE.PARENT;
				else
					handled_state = STATE.BREAK;

				if( (state & (int) IN_STATE.NONHANDLED_CONTINUE) != 0 )
					nonhandled_state = STATE.CONTINUE;
				else if( (state & (int) IN_STATE.NONHANDLED_PARENT) != 0 )
					nonhandled_state = STATE.PARENT;
				else
					nonhandled_state = STATE.BREAK;

				orig_handled_state = handled_state;
				orig_nonhandled_state = nonhandled_state;

				// Until SetupIcons walks the tree, PARENT resolves to BREAK, the same state the
				// walk assumes above the top level.
				parent_handled_state = handled_state != STATE.PARENT ? handled_state : STATE.BREAK;
				parent_nonhandled_state = nonhandled_state != STATE.PARENT ? nonhandled_state : STATE.BREAK;
			}

			/// <summary>
			/// Copies only name, code and the current states, so the readonly orig_ fields and the
			/// parent_ fields keep their default value, BREAK.
			/// </summary>
			protected ExceptionData( ExceptionData right )
			{
				this.name = right.name;
				this.code = right.code;

				this.handled_state = right.handled_state;
				this.nonhandled_state = right.nonhandled_state;
			}

			[ Flags ] private enum IN_STATE
			{
				BREAK						= 0x00,
				NONHANDLED_CONTINUE			= 0x01,
				HANDLED_CONTINUE			= 0x02,
				NONHANDLED_PARENT			= 0x04,
				HANDLED_PARENT				= 0x08,
			}

			/// <summary>
			/// Order matters: the values 0, 1 and 2 match the 'break', 'continue' and 'parent'
			/// combo items, so SelectedIndex is cast directly in both directions.
			/// </summary>
			[ ComVisible( false ) ] public enum STATE
			{
				BREAK,
				CONTINUE,
				PARENT,
			}
		};

		// Exception is unchanged (i.e. enabled) - for ListBox.
		//
		[ Serializable ] internal class ExceptionData2 : ExceptionData, ICloneable
		{
			// General exception info.
			//
			public string wildcarded_name;
			/// <summary>
			/// Number of dot-separated parts of name, set by UpdateCurrentException; it is 0 for
			/// selection rules. It bounds the two wildcard sliders together.
			/// </summary>
			public int path_len = 0;

			// Exception external data.
			//
			public bool dont_log = false;
			public bool capture_vars = true;
			/// <summary>
			/// CONTINUE by default, which matches break_or_continue index 1, 'Continue in'.
			/// </summary>
			public STATE state = STATE.CONTINUE;

			public SCOPE scope = SCOPE.FILE;
			public string scope_file = "";
			public string scope_class = "";
			public string scope_function = "";
			public string scope_selection = "";
			/// <summary>
			/// Block behind a SELECTION-scoped rule, and null for other scopes; double-click
			/// navigation and SubmitSelectionExceptionsChanges read its filename.
			/// </summary>
			public SmartExceptions.ExceptionBlock selection = null;

			/// <summary>
			/// Mirrors the list check box for non-selection rules; exceptions_list_ItemCheck keeps
			/// it in sync.
			/// </summary>
			public bool enabled = true;
			/// <summary>
			/// Saved slider state, so reselecting a rule restores its sliders. A max of 0 means
			/// never set, and UpdateCurrentException then uses path_len instead.
			/// </summary>
			public int wild_left_pos = 0;
			public int wild_left_max = 0;
			public bool wild_left_enabled = true;
			public int wild_right_pos = 0;
			public int wild_right_max = 0;
			public bool wild_right_enabled = true;

			/// <summary>
			/// Rule copied from a tree node: the pattern starts equal to the name, and the scope is
			/// FILE with an empty file.
			/// </summary>
			public ExceptionData2( ExceptionData ed )
				: base( ed )
			{
				wildcarded_name = name;
			}

			/// <summary>
			/// Passing state 0 to the base makes both tree states BREAK. Only a BREAK block type
			/// maps to BREAK, and every other type maps to CONTINUE. Wildcard sliders stay disabled
			/// because the pattern comes from the block.
			/// </summary>
			public ExceptionData2( SmartExceptions.ExceptionBlock eb )
				: base( eb.pattern, 0, 0 )
			{
				selection = eb;

				wildcarded_name = eb.pattern;
				dont_log = eb.dont_log;
				capture_vars = eb.capture_vars;
				state = eb.type == SmartExceptions.ExceptionBlock.TYPE.BREAK ? STATE.BREAK : STATE.CONTINUE;

				scope = SCOPE.SELECTION;
				scope_selection = eb.ToString();

				wild_left_enabled = wild_right_enabled = false;
			}

			public object Clone()
			{
				// Shallow copy: strings and the selection block reference are shared with the
				// original. Used by the Dup button.
				return MemberwiseClone();
			}

			public override string ToString()
			{
				// The list displays this text. For example, pattern "System.*", CONTINUE, FILE
				// scope with file a.cs and dont_log set gives "System.* - continue in file a.cs;
				// not logged".
				string str = wildcarded_name + @" - " + state.ToString().ToLower();

				switch( scope )
				{
					case SCOPE.FILE		: str += @" in file " + scope_file; break;
					case SCOPE.CLASS	: str += @" in class " + scope_class; break;
					case SCOPE.FUNCTION	: str += @" in function " + scope_function; break;
					case SCOPE.SELECTION: str += @" in selection: " + scope_selection; break;
				}

				if( dont_log )
					str += @"; not logged";
				if( !capture_vars )
					str += @"; variables not captured";

				return str;
			}

			// Explicit typecasting operators.
			//
			public static explicit operator dbgExecutionAction( ExceptionData2 exc )
			{
				// BREAK maps to the default action and CONTINUE to Go; anything else, such as
				// PARENT, also falls back to the default.
				switch( exc.state )
				{
					case STATE.BREAK	: return dbgExecutionAction.dbgExecutionActionDefault;
					case STATE.CONTINUE	: return dbgExecutionAction.dbgExecutionActionGo;
				}

				return dbgExecutionAction.dbgExecutionActionDefault;
			}
		}

		// ExceptionData pattern choosing widetrack.
		//
		internal enum SCOPE
		{
			FILE,
			CLASS,
			FUNCTION,
			SELECTION,
		}

		#region Private members

		// Setup's separator: marks the begin of Selection: exceptions.
		//
		private const string separator = " - - - - - ";

		// Refernece to the parent.
		//
		private SmartExceptions parent;

		// Components.
		//
		private System.Windows.Forms.Panel panel1;
		private eldanix.mySplitter splitter;
		private System.Windows.Forms.Panel panel2;
		internal System.Windows.Forms.TreeView exceptions_tree;
		private System.Windows.Forms.ComboBox handled_combo;
		private System.Windows.Forms.ComboBox nothandled_combo;
		private System.Windows.Forms.Label handled_label;
		private System.Windows.Forms.Label nothandled_label;
		private System.Windows.Forms.ImageList exceptions_imagelist;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.Panel panel4;
		private eldanix.mySplitter mySplitter2;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel panel7;
		private eldanix.mySplitter mySplitter1;
		private TextBox exception_name;
		private Button choose_class;
		private Button choose_function;
		private RadioButton in_file;
		private TextBox filename;
		private Button choose_file;
		private RadioButton in_selection;
		private RadioButton in_function;
		private RadioButton in_class;
		private ComboBox break_or_continue;
		private TextBox classname;
		private TextBox functionname;
		private TextBox selectionname;
		private TrackBar2 wild_left;
		private CheckBox capture_vars;
		private CheckBox dont_log;
		private ContextMenu exceptions_tree_context;
		private MenuItem context_collapse;
		private MenuItem context_expand;
		private MenuItem context_expand_all;
		private MenuItem menuItem4;
		private MenuItem context_add;
		private Panel panel8;
		private TrackBar2 wild_right;
		private CheckedListBox2 exceptions_list;
		private ToolTip tooltips;
		private ToolTip tooltips2;
		private Button remove_exception;
		private Button add_exception;
		internal CheckBox disable_all;

		// Design-time stuff.
		//
		private System.ComponentModel.IContainer components = null;

		// Design-time parameters.
		//
		[ SaveInRegistry ] private float splitter_position = 0.25f;
		[ SaveInRegistry ] private float splitter2_position = 0.4f;

		// Editable exceptions.
		//
		private ExceptionData2 current_exception = null;
		/// <summary>
		/// FullPath strings of expanded tree nodes, with levels joined by the tree's '#' separator.
		/// StoreExceptionFolds writes them and FillExceptions reads them.
		/// </summary>
		[ SaveInRegistry ] private string[] unfolded_exceptions = null;
		/// <summary>
		/// Last filter chosen in the source file dialog, kept across sessions.
		/// </summary>
		[ SaveInRegistry ] private int open_file_dialog_filter_index = 0;
		private bool enabled = true;

		#endregion

		#region Designer generated code

		/// <summary>
		/// Designer layout. Besides placement, the tree's PathSeparator '#' and Sorted flag, and
		/// the fixed item order of the three combos, are relied on by the code below.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.choose_file = new System.Windows.Forms.Button();
			this.exceptions_imagelist = new System.Windows.Forms.ImageList(this.components);
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.add_exception = new System.Windows.Forms.Button();
			this.choose_function = new System.Windows.Forms.Button();
			this.nothandled_label = new System.Windows.Forms.Label();
			this.exceptions_tree_context = new System.Windows.Forms.ContextMenu();
			this.context_collapse = new System.Windows.Forms.MenuItem();
			this.context_expand = new System.Windows.Forms.MenuItem();
			this.context_expand_all = new System.Windows.Forms.MenuItem();
			this.context_add = new System.Windows.Forms.MenuItem();
			this.mySplitter2 = new eldanix.mySplitter();
			this.mySplitter1 = new eldanix.mySplitter();
			this.nothandled_combo = new System.Windows.Forms.ComboBox();
			this.capture_vars = new System.Windows.Forms.CheckBox();
			this.in_selection = new System.Windows.Forms.RadioButton();
			this.in_function = new System.Windows.Forms.RadioButton();
			this.functionname = new System.Windows.Forms.TextBox();
			this.handled_combo = new System.Windows.Forms.ComboBox();
			this.choose_class = new System.Windows.Forms.Button();
			this.wild_left = new SmartHelp3.SmartExceptionsExtension.TrackBar2();
			this.tooltips = new System.Windows.Forms.ToolTip(this.components);
			this.wild_right = new SmartHelp3.SmartExceptionsExtension.TrackBar2();
			this.in_file = new System.Windows.Forms.RadioButton();
			this.splitter = new eldanix.mySplitter();
			this.exception_name = new System.Windows.Forms.TextBox();
			this.filename = new System.Windows.Forms.TextBox();
			this.classname = new System.Windows.Forms.TextBox();
			this.selectionname = new System.Windows.Forms.TextBox();
			this.dont_log = new System.Windows.Forms.CheckBox();
			this.exceptions_tree = new System.Windows.Forms.TreeView();
			this.break_or_continue = new System.Windows.Forms.ComboBox();
			this.tooltips2 = new System.Windows.Forms.ToolTip(this.components);
			this.disable_all = new System.Windows.Forms.CheckBox();
			this.exceptions_list = new SmartHelp3.SmartExceptionsExtension.CheckedListBox2();
			this.in_class = new System.Windows.Forms.RadioButton();
			this.handled_label = new System.Windows.Forms.Label();
			this.panel8 = new System.Windows.Forms.Panel();
			this.panel4 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel7 = new System.Windows.Forms.Panel();
			this.panel5 = new System.Windows.Forms.Panel();
			this.remove_exception = new System.Windows.Forms.Button();
			this.panel6 = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.wild_left)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.wild_right)).BeginInit();
			this.panel8.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel7.SuspendLayout();
			this.panel5.SuspendLayout();
			this.panel6.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// choose_file
			// 
			this.choose_file.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.choose_file.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.choose_file.Location = new System.Drawing.Point(153, 32);
			this.choose_file.Name = "choose_file";
			this.choose_file.Size = new System.Drawing.Size(20, 23);
			this.choose_file.TabIndex = 5;
			this.tooltips.SetToolTip(this.choose_file, "Choose file.");
			this.choose_file.Click += new System.EventHandler(this.choose_file_Click);
			// 
			// exceptions_imagelist
			// 
			this.exceptions_imagelist.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.exceptions_imagelist.ImageSize = new System.Drawing.Size( 16,  16);
			this.exceptions_imagelist.TransparentColor = System.Drawing.Color.Lime;
			
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 3;
			this.menuItem4.Text = "-";
			// 
			// add_exception
			// 
			this.add_exception.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.add_exception.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.add_exception.Location = new System.Drawing.Point(61, 0);
			this.add_exception.Name = "add_exception";
			this.add_exception.Size = new System.Drawing.Size(40, 24);
			this.add_exception.TabIndex = 1;
			this.add_exception.Text = "&Dup";
			this.tooltips.SetToolTip(this.add_exception, "Duplicate current exception.");
			this.add_exception.Click += new System.EventHandler(this.add_exception_Click);
			// 
			// choose_function
			// 
			this.choose_function.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.choose_function.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.choose_function.Location = new System.Drawing.Point(153, 80);
			this.choose_function.Name = "choose_function";
			this.choose_function.Size = new System.Drawing.Size(20, 23);
			this.choose_function.TabIndex = 11;
			this.tooltips.SetToolTip(this.choose_function, "Choose function.");
			this.choose_function.Click += new System.EventHandler(this.choose_function_Click);
			// 
			// nothandled_label
			// 
			this.nothandled_label.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.nothandled_label.Location = new System.Drawing.Point(96, 404);
			this.nothandled_label.Name = "nothandled_label";
			this.nothandled_label.Size = new System.Drawing.Size(116, 24);
			this.nothandled_label.TabIndex = 3;
			this.nothandled_label.Text = " - not handled exc.";
			this.nothandled_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// exceptions_tree_context
			// 
			this.exceptions_tree_context.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                                 this.context_collapse,
                                                                                                 this.context_expand,
                                                                                                 this.context_expand_all,
                                                                                                 this.menuItem4,
                                                                                                 this.context_add});
			this.exceptions_tree_context.Popup += new System.EventHandler(this.exceptions_tree_Popup);
			// 
			// context_collapse
			// 
			this.context_collapse.Index = 0;
			this.context_collapse.Text = "&Collapse";
			this.context_collapse.Click += new System.EventHandler(this.context_collapse_Click);
			// 
			// context_expand
			// 
			this.context_expand.Index = 1;
			this.context_expand.Text = "&Expand";
			this.context_expand.Click += new System.EventHandler(this.context_expand_Click);
			// 
			// context_expand_all
			// 
			this.context_expand_all.Index = 2;
			this.context_expand_all.Text = "E&xpand All";
			this.context_expand_all.Click += new System.EventHandler(this.context_expand_all_Click);
			// 
			// context_add
			// 
			this.context_add.Index = 4;
			this.context_add.Text = "&Add ->";
			this.context_add.Click += new System.EventHandler(this.context_add_Click);
			// 
			// mySplitter2
			// 
			this.mySplitter2.BackColor = System.Drawing.SystemColors.ControlDark;
			this.mySplitter2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.mySplitter2.Factor = 0.4F;
			this.mySplitter2.Location = new System.Drawing.Point(116, 0);
			this.mySplitter2.Name = "mySplitter2";
			this.mySplitter2.Size = new System.Drawing.Size(6, 128);
			this.mySplitter2.TabIndex = 8;
			this.mySplitter2.TabStop = false;
			// 
			// mySplitter1
			// 
			this.mySplitter1.Enabled = false;
			this.mySplitter1.Factor = 0.5F;
			this.mySplitter1.Location = new System.Drawing.Point(57, 0);
			this.mySplitter1.Name = "mySplitter1";
			this.mySplitter1.Size = new System.Drawing.Size(2, 36);
			this.mySplitter1.TabIndex = 10;
			this.mySplitter1.TabStop = false;
			// 
			// nothandled_combo
			// 
			this.nothandled_combo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.nothandled_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.nothandled_combo.DropDownWidth = 88;
			this.nothandled_combo.Items.AddRange(new object[] {
																  "break",
																  "continue",
																  "parent"});
			this.nothandled_combo.Location = new System.Drawing.Point(4, 404);
			this.nothandled_combo.Name = "nothandled_combo";
			this.nothandled_combo.Size = new System.Drawing.Size(88, 21);
			this.nothandled_combo.TabIndex = 3;
			this.nothandled_combo.SelectedIndexChanged += new System.EventHandler(this.nothandled_combo_SelectedIndexChanged);
			// 
			// capture_vars
			// 
			this.capture_vars.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.capture_vars.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.capture_vars.Location = new System.Drawing.Point(0, 96);
			this.capture_vars.Name = "capture_vars";
			this.capture_vars.Size = new System.Drawing.Size(128, 24);
			this.capture_vars.TabIndex = 2;
			this.capture_vars.Text = "Capture &variables";
			this.capture_vars.CheckedChanged += new System.EventHandler(this.capture_vars_CheckedChanged);
			// 
			// in_selection
			// 
			this.in_selection.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.in_selection.Location = new System.Drawing.Point(20, 104);
			this.in_selection.Name = "in_selection";
			this.in_selection.Size = new System.Drawing.Size(80, 24);
			this.in_selection.TabIndex = 12;
			this.in_selection.Text = "&selection";
			this.in_selection.CheckedChanged += new System.EventHandler(this.in_selection_CheckedChanged);
			// 
			// in_function
			// 
			this.in_function.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.in_function.Location = new System.Drawing.Point(20, 80);
			this.in_function.Name = "in_function";
			this.in_function.Size = new System.Drawing.Size(80, 24);
			this.in_function.TabIndex = 9;
			this.in_function.Text = "func&tion";
			this.in_function.CheckedChanged += new System.EventHandler(this.in_function_CheckedChanged);
			// 
			// functionname
			// 
			this.functionname.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.functionname.Location = new System.Drawing.Point(100, 80);
			this.functionname.Name = "functionname";
			this.functionname.Size = new System.Drawing.Size(53, 20);
			this.functionname.TabIndex = 10;
			this.functionname.Text = "";
			this.functionname.Resize += new System.EventHandler(this.exception_name_Resize);
			this.functionname.TextChanged += new System.EventHandler(this.functionname_TextChanged);
			// 
			// handled_combo
			// 
			this.handled_combo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.handled_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.handled_combo.DropDownWidth = 88;
			this.handled_combo.Items.AddRange(new object[] {
															   "break",
															   "continue",
															   "parent"});
			this.handled_combo.Location = new System.Drawing.Point(4, 376);
			this.handled_combo.Name = "handled_combo";
			this.handled_combo.Size = new System.Drawing.Size(88, 21);
			this.handled_combo.TabIndex = 1;
			this.handled_combo.SelectedIndexChanged += new System.EventHandler(this.handled_combo_SelectedIndexChanged);
			// 
			// choose_class
			// 
			this.choose_class.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.choose_class.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.choose_class.Location = new System.Drawing.Point(153, 56);
			this.choose_class.Name = "choose_class";
			this.choose_class.Size = new System.Drawing.Size(20, 23);
			this.choose_class.TabIndex = 8;
			this.tooltips.SetToolTip(this.choose_class, "Choose class.");
			this.choose_class.Click += new System.EventHandler(this.choose_class_Click);
			// 
			// wild_left
			// 
			this.wild_left.AutoSize = false;
			this.wild_left.Dock = System.Windows.Forms.DockStyle.Fill;
			this.wild_left.LargeChange = 1;
			this.wild_left.Name = "wild_left";
			this.wild_left.Size = new System.Drawing.Size(57, 36);
			this.wild_left.TabIndex = 0;
			this.wild_left.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
			this.tooltips.SetToolTip(this.wild_left, "Make a pattern of original exception by stripping namespaces from the left.");
			this.wild_left.Scroll += new System.EventHandler(this.wild_left_Scroll);
			// 
			// tooltips
			// 
			this.tooltips.AutoPopDelay = 50000;
			this.tooltips.InitialDelay = 500;
			this.tooltips.ReshowDelay = 100;
			// 
			// wild_right
			// 
			this.wild_right.AutoSize = false;
			this.wild_right.Dock = System.Windows.Forms.DockStyle.Fill;
			this.wild_right.LargeChange = 1;
			this.wild_right.Name = "wild_right";
			this.wild_right.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.wild_right.Size = new System.Drawing.Size(56, 36);
			this.wild_right.TabIndex = 0;
			this.wild_right.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
			this.tooltips.SetToolTip(this.wild_right, "Make a pattern of original exception by stripping classes and namespaces from the right.");
			this.wild_right.Scroll += new System.EventHandler(this.wild_right_Scroll);
			// 
			// in_file
			// 
			this.in_file.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.in_file.Location = new System.Drawing.Point(20, 32);
			this.in_file.Name = "in_file";
			this.in_file.Size = new System.Drawing.Size(80, 24);
			this.in_file.TabIndex = 3;
			this.in_file.Text = "&file";
			this.in_file.CheckedChanged += new System.EventHandler(this.in_file_CheckedChanged);
			// 
			// splitter
			// 
			this.splitter.BackColor = System.Drawing.SystemColors.ControlDark;
			this.splitter.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitter.Factor = 0.5F;
			this.splitter.Location = new System.Drawing.Point(308, 0);
			this.splitter.MinExtra = 50;
			this.splitter.MinSize = 2;
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(6, 464);
			this.splitter.TabIndex = 1;
			this.splitter.TabStop = false;
			// 
			// exception_name
			// 
			this.exception_name.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.exception_name.Location = new System.Drawing.Point(0, 8);
			this.exception_name.Name = "exception_name";
			this.exception_name.Size = new System.Drawing.Size(113, 20);
			this.exception_name.TabIndex = 0;
			this.exception_name.Text = "textBox1";
			this.exception_name.Resize += new System.EventHandler(this.exception_name_Resize);
			this.exception_name.TextChanged += new System.EventHandler(this.exception_name_TextChanged);
			// 
			// filename
			// 
			this.filename.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.filename.Location = new System.Drawing.Point(100, 32);
			this.filename.Name = "filename";
			this.filename.Size = new System.Drawing.Size(53, 20);
			this.filename.TabIndex = 4;
			this.filename.Text = "";
			this.filename.Resize += new System.EventHandler(this.exception_name_Resize);
			this.filename.TextChanged += new System.EventHandler(this.filename_TextChanged);
			// 
			// classname
			// 
			this.classname.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.classname.Location = new System.Drawing.Point(100, 56);
			this.classname.Name = "classname";
			this.classname.Size = new System.Drawing.Size(53, 20);
			this.classname.TabIndex = 7;
			this.classname.Text = "";
			this.classname.Resize += new System.EventHandler(this.exception_name_Resize);
			this.classname.TextChanged += new System.EventHandler(this.classname_TextChanged);
			// 
			// selectionname
			// 
			this.selectionname.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.selectionname.Location = new System.Drawing.Point(100, 104);
			this.selectionname.Name = "selectionname";
			this.selectionname.ReadOnly = true;
			this.selectionname.Size = new System.Drawing.Size(76, 20);
			this.selectionname.TabIndex = 13;
			this.selectionname.Text = "";
			this.selectionname.Resize += new System.EventHandler(this.exception_name_Resize);
			// 
			// dont_log
			// 
			this.dont_log.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.dont_log.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.dont_log.Location = new System.Drawing.Point(0, 72);
			this.dont_log.Name = "dont_log";
			this.dont_log.Size = new System.Drawing.Size(113, 24);
			this.dont_log.TabIndex = 1;
			this.dont_log.Text = "Don't &log";
			this.dont_log.CheckedChanged += new System.EventHandler(this.dont_log_CheckedChanged);
			// 
			// exceptions_tree
			// 
			this.exceptions_tree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.exceptions_tree.ContextMenu = this.exceptions_tree_context;
			this.exceptions_tree.FullRowSelect = true;
			this.exceptions_tree.HideSelection = false;
			this.exceptions_tree.HotTracking = true;
			this.exceptions_tree.Location = new System.Drawing.Point(4, 4);
			this.exceptions_tree.Name = "exceptions_tree";
			this.exceptions_tree.PathSeparator = "#";
			this.exceptions_tree.Size = new System.Drawing.Size(300, 364);
			this.exceptions_tree.Sorted = true;
			this.exceptions_tree.TabIndex = 0;
			this.exceptions_tree.DoubleClick += new System.EventHandler(this.exceptions_tree_DoubleClick);
			this.exceptions_tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.exceptions_tree_AfterSelect);
			// 
			// break_or_continue
			// 
			this.break_or_continue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.break_or_continue.DropDownWidth = 88;
			this.break_or_continue.ItemHeight = 13;
			this.break_or_continue.Items.AddRange(new object[] {
																   "Break in",
																   "Continue in"});
			this.break_or_continue.Location = new System.Drawing.Point(12, 0);
			this.break_or_continue.Name = "break_or_continue";
			this.break_or_continue.Size = new System.Drawing.Size(96, 21);
			this.break_or_continue.TabIndex = 0;
			this.break_or_continue.SelectedIndexChanged += new System.EventHandler(this.break_or_continue_SelectedIndexChanged);
			// 
			// tooltips2
			// 
			this.tooltips2.AutoPopDelay = 50000;
			this.tooltips2.InitialDelay = 1;
			this.tooltips2.ReshowDelay = 1;
			// 
			// disable_all
			// 
			this.disable_all.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.disable_all.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.disable_all.Location = new System.Drawing.Point(12, 436);
			this.disable_all.Name = "disable_all";
			this.disable_all.Size = new System.Drawing.Size(184, 24);
			this.disable_all.TabIndex = 4;
			this.disable_all.Text = "Disa&ble SmartExceptions";
			this.disable_all.CheckedChanged += new System.EventHandler(this.disable_all_CheckedChanged);
			// 
			// exceptions_list
			// 
			this.exceptions_list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.exceptions_list.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this.exceptions_list.HorizontalScrollbar = true;
			this.exceptions_list.IntegralHeight = false;
			this.exceptions_list.Location = new System.Drawing.Point(4, 4);
			this.exceptions_list.Name = "exceptions_list";
			this.exceptions_list.Size = new System.Drawing.Size(292, 324);
			this.exceptions_list.TabIndex = 0;
			this.exceptions_list.DoubleClick += new System.EventHandler(this.exceptions_list_DoubleClick);
			this.exceptions_list.SelectedIndexChanged += new System.EventHandler(this.exceptions_list_SelectedIndexChanged);
			this.exceptions_list.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.exceptions_list_ItemCheck);
			// 
			// in_class
			// 
			this.in_class.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.in_class.Location = new System.Drawing.Point(20, 56);
			this.in_class.Name = "in_class";
			this.in_class.Size = new System.Drawing.Size(80, 24);
			this.in_class.TabIndex = 6;
			this.in_class.Text = "&class";
			this.in_class.CheckedChanged += new System.EventHandler(this.in_class_CheckedChanged);
			// 
			// handled_label
			// 
			this.handled_label.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.handled_label.Location = new System.Drawing.Point(96, 376);
			this.handled_label.Name = "handled_label";
			this.handled_label.Size = new System.Drawing.Size(116, 24);
			this.handled_label.TabIndex = 2;
			this.handled_label.Text = " - handled exc.";
			this.handled_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel8
			// 
			this.panel8.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                             this.wild_right});
			this.panel8.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel8.Location = new System.Drawing.Point(59, 0);
			this.panel8.Name = "panel8";
			this.panel8.Size = new System.Drawing.Size(56, 36);
			this.panel8.TabIndex = 9;
			// 
			// panel4
			// 
			this.panel4.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                             this.panel3,
                                                                             this.capture_vars,
                                                                             this.exception_name,
                                                                             this.dont_log});
			this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(116, 128);
			this.panel4.TabIndex = 0;
			// 
			// panel3
			// 
			this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel3.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                             this.panel8,
                                                                             this.mySplitter1,
                                                                             this.panel7});
			this.panel3.Location = new System.Drawing.Point(0, 32);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(115, 36);
			this.panel3.TabIndex = 5;
			// 
			// panel7
			// 
			this.panel7.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                             this.wild_left});
			this.panel7.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel7.Name = "panel7";
			this.panel7.Size = new System.Drawing.Size(57, 36);
			this.panel7.TabIndex = 9;
			// 
			// panel5
			// 
			this.panel5.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                             this.filename,
                                                                             this.choose_file,
                                                                             this.in_selection,
                                                                             this.in_function,
                                                                             this.in_file,
                                                                             this.in_class,
                                                                             this.break_or_continue,
                                                                             this.classname,
                                                                             this.functionname,
                                                                             this.selectionname,
                                                                             this.choose_class,
                                                                             this.choose_function,
                                                                             this.add_exception,
                                                                             this.remove_exception});
			this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel5.Location = new System.Drawing.Point(116, 0);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(176, 128);
			this.panel5.TabIndex = 1;
			// 
			// remove_exception
			// 
			this.remove_exception.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.remove_exception.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.remove_exception.Location = new System.Drawing.Point(105, 0);
			this.remove_exception.Name = "remove_exception";
			this.remove_exception.Size = new System.Drawing.Size(68, 24);
			this.remove_exception.TabIndex = 2;
			this.remove_exception.Text = "&Remove";
			this.remove_exception.Click += new System.EventHandler(this.remove_exception_Click);
			// 
			// panel6
			// 
			this.panel6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel6.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                             this.mySplitter2,
                                                                             this.panel5,
                                                                             this.panel4});
			this.panel6.Location = new System.Drawing.Point(4, 332);
			this.panel6.Name = "panel6";
			this.panel6.Size = new System.Drawing.Size(292, 128);
			this.panel6.TabIndex = 8;
			// 
			// panel1
			// 
			this.panel1.AutoScroll = true;
			this.panel1.AutoScrollMinSize = new System.Drawing.Size(210, 100);
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                             this.disable_all,
                                                                             this.nothandled_combo,
                                                                             this.handled_combo,
                                                                             this.handled_label,
                                                                             this.exceptions_tree,
                                                                             this.nothandled_label});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(308, 464);
			this.panel1.TabIndex = 1;
			// 
			// panel2
			// 
			this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                             this.exceptions_list,
                                                                             this.panel6});
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(314, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(302, 464);
			this.panel2.TabIndex = 2;
			// 
			// SmartExceptionsSetup
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                      this.panel2,
                                                                      this.splitter,
                                                                      this.panel1});
			this.Name = "SmartExceptionsSetup";
			this.Size = new System.Drawing.Size(616, 464);
			((System.ComponentModel.ISupportInitialize)(this.wild_left)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.wild_right)).EndInit();
			this.panel8.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel7.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panel6.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		// 'handled_state' selection event.
		//
		private void handled_combo_SelectedIndexChanged(object sender, System.EventArgs e)
		{			
			// Also fires when AfterSelect sets SelectedIndex, writing the same value back. Icons
			// depend only on handled states, so only this handler rebuilds them.
			if( exceptions_tree.SelectedNode != null )
			{
				ExceptionData exc_data = exceptions_tree.SelectedNode.Tag as ExceptionData;
				exc_data.handled_state = (ExceptionData.STATE) handled_combo.SelectedIndex;

				// Setup icons indicating parent's exceptions state.
				//
				SetupIcons();
			}
		}

		// 'nonhandled_state' selection event.
		//
		private void nothandled_combo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if( exceptions_tree.SelectedNode != null )
			{
				ExceptionData exc_data = exceptions_tree.SelectedNode.Tag as ExceptionData;
				// Not-handled states have no icons, so parent_nonhandled_state is refreshed only
				// at the next SetupIcons walk, for example in GetExceptionsState.
				exc_data.nonhandled_state = (ExceptionData.STATE) nothandled_combo.SelectedIndex;
			}
		}

		// Exception-being-selected event.
		//
		private void exceptions_tree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Every node Tag is an ExceptionData set by FillExceptions. While the panel is
			// disabled the combos stay greyed even with a node selected.
			if( exceptions_tree.SelectedNode != null && Enabled )
			{
				ExceptionData exc_data = exceptions_tree.SelectedNode.Tag as ExceptionData;

				handled_combo.SelectedIndex = (int) exc_data.handled_state;
				nothandled_combo.SelectedIndex = (int) exc_data.nonhandled_state;

				handled_combo.Enabled = true;
				handled_label.Enabled = true;
				nothandled_combo.Enabled = true;
				nothandled_label.Enabled = true;
			}
			else
			{
				handled_combo.Enabled = false;
				handled_label.Enabled = false;
				nothandled_combo.Enabled = false;
				nothandled_label.Enabled = false;
			}
		}

		// Exception-being-selected event.
		//
		private void exceptions_tree_DoubleClick(object sender, System.EventArgs e)
		{
			if( exceptions_tree.SelectedNode != null )
			{
				// Only leaves become rules; a node with children just expands on double-click.
				if( exceptions_tree.SelectedNode.Nodes == null || exceptions_tree.SelectedNode.Nodes.Count == 0 )
					if( Enabled )
					{
						// Made current first; adding with select then fires SelectedIndexChanged,
						// which calls UpdateCurrentException again for the same object.
						UpdateCurrentException( new ExceptionData2( exceptions_tree.SelectedNode.Tag as ExceptionData ) );
						AddListItem( current_exception, true );
					}
			}
		}

		// Context menu commands.
		//
		private void context_collapse_Click(object sender, System.EventArgs e)
		{
			if( exceptions_tree.SelectedNode.IsExpanded )
				exceptions_tree.SelectedNode.Collapse();
		}
		private void context_expand_Click(object sender, System.EventArgs e)
		{
			if( exceptions_tree.SelectedNode != null )
				if( !exceptions_tree.SelectedNode.IsExpanded )
					exceptions_tree.SelectedNode.Expand();
		}
		private void context_expand_all_Click(object sender, System.EventArgs e)
		{
			if( exceptions_tree.SelectedNode != null )
				if( !exceptions_tree.SelectedNode.IsExpanded )
					exceptions_tree.SelectedNode.ExpandAll();
		}
		/// <summary>
		/// Shares the double-click path, so Add on an inner node does nothing.
		/// </summary>
		private void context_add_Click(object sender, System.EventArgs e)
		{
			if( Enabled )
				exceptions_tree_DoubleClick( sender, e );
		}

		// Setup & enable comands of tree's context menu.
		//
		private void exceptions_tree_Popup(object sender, System.EventArgs e)
		{
			// The tree does not select on right-click, so the node under the mouse is selected
			// here and the commands act on it. This fires AfterSelect, and a click on blank space
			// selects null, which disables every command.
			TreeNode node = exceptions_tree.GetNodeAt( exceptions_tree.PointToClient( Control.MousePosition ) );
			exceptions_tree.SelectedNode = node; // force selection

			context_collapse.Enabled = false;
			context_expand.Enabled = false;
			context_expand_all.Enabled = false;
			context_add.Enabled = false;

			if( node != null )
			{
				context_add.Enabled = Enabled;

				// Parents offer Collapse when expanded and Expand or Expand All when collapsed;
				// leaves offer only Add.
				if( node.Nodes != null && node.Nodes.Count > 0 )
					if( node.IsExpanded )
						context_collapse.Enabled = true;
					else
					{
						context_expand.Enabled = true;
						context_expand_all.Enabled = true;
					}
			}
		}

		// Exceptions list selection changed event.
		//
		private void exceptions_list_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Selecting the separator yields null, which clears the editor.
			UpdateCurrentException( exceptions_list.SelectedItem as ExceptionData2 );
		}

		// Exceptions list check state changed event.
		//
		private void exceptions_list_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// The item whose check changes, which need not be the selected one (AddListItem checks
			// a new selection rule without selecting it).
			ExceptionData2 data = exceptions_list.Items[ e.Index ] as ExceptionData2;

			if( data != null )
			{
				// Selection rules cannot be unchecked, and the separator cannot be checked; every
				// other rule records its check in enabled.
				if( data.scope != SCOPE.SELECTION )
					data.enabled = e.NewValue != CheckState.Unchecked;
				else
					e.NewValue = CheckState.Checked;
			}
			else
				e.NewValue = CheckState.Unchecked;	// separator
		}

		// 'Set attributes' button event.
		//
		private void exceptions_list_DoubleClick(object sender, System.EventArgs e)
		{
			if( exceptions_list.SelectedIndex != -1 )
			{
				ExceptionData2 data = exceptions_list.SelectedItem as ExceptionData2;
				if( data != null && data.scope == SCOPE.SELECTION )
					try
					{
						// Opens the block's file through the IDE command, with the path quoted so
						// spaces survive.
						Globals.app.ExecuteCommand( @"File.OpenFile", Utils.DoubleQuoteString( data.selection.filename ) );

						TextDocument text_document = Globals.app.ActiveDocument.Object( @"TextDocument" ) as TextDocument;

						if( text_document != null )
						{
							// The caret goes to the end of end_line first and is then extended
							// back to column 1 of start_line, which selects the whole block. Any
							// failure, such as a missing file, is ignored.
							text_document.Selection.MoveToLineAndOffset( data.selection.end_line, 1, false );
							text_document.Selection.EndOfLine( false );
							text_document.Selection.MoveToLineAndOffset( data.selection.start_line, 1, true );
						}
					}
					catch
					{
					}
			}
		}

		// Exception name processing event.
		//
		private void exception_name_TextChanged(object sender, System.EventArgs e)
		{
			// The ReadOnly guard skips the programmatic writes made while a slider strips parts.
			// Only a name with no stripping is editable.
			if( current_exception != null && !exception_name.ReadOnly )
			{
				current_exception.name = current_exception.wildcarded_name = exception_name.Text;
				// Recomputes path_len and the slider limits for the new name. No loop occurs,
				// because UpdateCurrentException writes the text only when it differs.
				UpdateCurrentException( current_exception );
				Update();
				UpdateTooltips();
			}
		}

		// exception_name resizing event.
		//
		private void exception_name_Resize(object sender, System.EventArgs e)
		{
			// Width changes can make text newly truncated or fully visible, so the tooltips are
			// recomputed.
			UpdateTooltips();
		}

		// 'dont_log' toggling event.
		//
		private void dont_log_CheckedChanged(object sender, System.EventArgs e)
		{
			if( current_exception != null )
			{
				current_exception.dont_log = dont_log.Checked;
				Update();
			}
		}

		// 'capture_vars' toggling event.
		//
		private void capture_vars_CheckedChanged(object sender, System.EventArgs e)
		{
			if( current_exception != null )
			{
				current_exception.capture_vars = capture_vars.Checked;
				Update();
			}
		}

		// 'wild_left' scrolling event.
		//
		private void wild_left_Scroll(object sender, System.EventArgs e)
		{
			if( current_exception != null )
			{
				// Both sliders share one budget. For a three-part name with left at 1, right can
				// go up to 2, and a slider with nothing left to strip is disabled.
				wild_right.Maximum = current_exception.path_len - wild_left.Value;
				wild_right.Enabled = wild_right.Maximum > 0;

				current_exception.wildcarded_name = FormWildText( current_exception.name, wild_left.Value, wild_right.Value );

				// Set before the text write below, so exception_name_TextChanged ignores that
				// write unless both sliders are back at 0.
				exception_name.ReadOnly = !( wild_left.Value + wild_right.Value == 0 );

				// Saved into the rule so reselecting it restores these slider positions.
				UpdateWildState();

				exception_name.Text = current_exception.wildcarded_name;
				Update();
				UpdateTooltips();
			}
		}

		// 'wild_right' scrolling event.
		//
		private void wild_right_Scroll(object sender, System.EventArgs e)
		{
			if( current_exception != null )
			{
				wild_left.Maximum = current_exception.path_len - wild_right.Value;
				wild_left.Enabled = wild_left.Maximum > 0;

				current_exception.wildcarded_name = FormWildText( current_exception.name, wild_left.Value, wild_right.Value );

				exception_name.ReadOnly = !( wild_left.Value + wild_right.Value == 0 );

				UpdateWildState();

				exception_name.Text = current_exception.wildcarded_name;
				Update();
				UpdateTooltips();
			}
		}

		// Decimate exception name text.
		//
		private static string FormWildText( string input, int left, int right )
		{
			// With s.Length 3: left+right of 0 returns the input unchanged; 3 or more returns "*".
			// Left 1 and right 1 passes start 1 and count 1 to FormList, with a "*." prefix and a
			// ".*" suffix.
			string[] s = input.Split( '.' );

			if( left + right < s.Length )
			{
				if( left + right > 0 )
					return Utils.FormList( s, @".", right > 0 ? @".*" : "", left > 0 ? @"*." : "", left, s.Length - left - right );
			}
			else
				return "*";

			return input;
		}

		// Update wild sliders state take a current exception.
		//
		private void UpdateWildState()
		{
			if( current_exception != null )
			{
				current_exception.wild_left_pos = wild_left.Value;
				current_exception.wild_left_max = wild_left.Maximum;
				current_exception.wild_left_enabled = wild_left.Enabled;

				current_exception.wild_right_pos = wild_right.Value;
				current_exception.wild_right_max =wild_right.Maximum;
				current_exception.wild_right_enabled = wild_right.Enabled;
			}
		}

		// Breeak or continue.
		//
		private void break_or_continue_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if( current_exception != null )
			{
				// 'Break in' at 0 and 'Continue in' at 1 match STATE.BREAK and STATE.CONTINUE.
				current_exception.state = (ExceptionData.STATE) break_or_continue.SelectedIndex;
				Update();
			}
		}

		// Add copy of current exception to the list of ignored ones.
		//
		private void add_exception_Click(object sender, System.EventArgs e)
		{
			if( current_exception != null )
			{
				// The clone becomes current and is appended and selected, while the original stays
				// in the list unchanged.
				current_exception = (ExceptionData2) current_exception.Clone();
				AddListItem( current_exception, true );
			}
		}

		// Remove current exception from the list of ignored ones.
		//
		private void remove_exception_Click(object sender, System.EventArgs e)
		{
			if( current_exception != null )
			{
				// Looked up by reference. The editor is cleared before removal so that it no
				// longer refers to the removed rule.
				int index = exceptions_list.Items.IndexOf( current_exception );
				if( index != -1 )
				{
					UpdateCurrentException( null );
					exceptions_list.Items.RemoveAt( index );
				}
			}
		}

		// 'in_file' toggling event.
		//
		private void in_file_CheckedChanged(object sender, System.EventArgs e)
		{
			// Runs on both check and uncheck, so only the checked radio sets the scope.
			// UpdateCurrentException also calls it directly to sync the controls when Checked did
			// not change.
			filename.Enabled = in_file.Checked;
			choose_file.Enabled = in_file.Checked;

			if( in_file.Checked && current_exception != null )
				current_exception.scope = SCOPE.FILE;

			Update();
		}

		// 'in_class' toggling event.
		//
		private void in_class_CheckedChanged(object sender, System.EventArgs e)
		{
			classname.Enabled = in_class.Checked;
			choose_class.Enabled = in_class.Checked;

			if( in_class.Checked && current_exception != null )
				current_exception.scope = SCOPE.CLASS;

			Update();
		}

		// 'in_function' toggling event.
		//
		private void in_function_CheckedChanged(object sender, System.EventArgs e)
		{
			functionname.Enabled = in_function.Checked;
			choose_function.Enabled = in_function.Checked;

			if( in_function.Checked && current_exception != null )
				current_exception.scope = SCOPE.FUNCTION;

			Update();
		}

		// 'in_selection' toggling event.
		//
		private void in_selection_CheckedChanged(object sender, System.EventArgs e)
		{
			// The selection box is live only for a selection rule.
			if( in_selection.Checked && current_exception != null )
			{
				current_exception.scope = SCOPE.SELECTION;
				selectionname.Enabled = true;
			}
			else
				selectionname.Enabled = false;

			Update();
		}

		// filename changed event.
		//
		private void filename_TextChanged(object sender, System.EventArgs e)
		{
			if( current_exception != null )
			{
				current_exception.scope_file = filename.Text;

				// File.Exists returns false for empty or malformed text, so such text also turns
				// red.
				filename.ForeColor = File.Exists(filename.Text) ? DefaultForeColor : Color.Red;

				UpdateTooltips();
			}

			Update();
		}

		// classname changed event.
		//
		private void classname_TextChanged(object sender, System.EventArgs e)
		{
			if( current_exception != null )
			{
				current_exception.scope_class = classname.Text;

				UpdateTooltips();
			}

			Update();
		}

		// functionname changed event.
		//
		private void functionname_TextChanged(object sender, System.EventArgs e)
		{
			if( current_exception != null )
			{
				current_exception.scope_function = functionname.Text;

				UpdateTooltips();
			}

			Update();
		}

		// 'Browse' button pressed event.
		//
		private void choose_file_Click(object sender, System.EventArgs e)
		{
			if( current_exception != null )
			{
				// A blank box names no folder (GetDirectoryName throws for it), and GetDirectoryName
				// returns null for a root path, which is why both results are checked.
				string initial_dir_str = filename.Text.Trim().Length > 0 ? Path.GetDirectoryName( filename.Text ) : null;
				// Path.GetFileName of an empty box gives an empty string, which leaves the
				// dialog's file box blank.
				string filename_str = Path.GetFileName( filename.Text );

				using( OpenFileDialog ofd = new OpenFileDialog() )
				{
					if( initial_dir_str != null )
						ofd.InitialDirectory = initial_dir_str;
					if( filename_str != null )
						ofd.FileName = filename_str;

					ofd.CheckFileExists = false;
					ofd.CheckPathExists = false;
					ofd.RestoreDirectory = true;

					ofd.Title = @"Select source file";
					ofd.Filter = @"Source files (*.cs; *.cpp; *.c; *.cxx; *.h; *.hpp; *.hxx)|*.cs;*.cpp;*.c;*.cxx;*.h;*.hpp;*.hxx|All files (*.*)|*.*";
					ofd.FilterIndex = open_file_dialog_filter_index;

					// After OK, FileName holds a full path, and Path.Combine returns a rooted
					// second argument unchanged, so the box receives the chosen path.
					if( ofd.ShowDialog() == DialogResult.OK )
						filename.Text = Path.Combine( ofd.InitialDirectory, ofd.FileName );
					// Recorded even on cancel, and persisted for the next session.
					open_file_dialog_filter_index = ofd.FilterIndex;
				}
			}
		}

		// 'Browse' button pressed event.
		//
		private void choose_class_Click(object sender, System.EventArgs e)
		{
			// Browsing needs an open solution.
			if( current_exception != null && Globals.app.Solution != null )
			{
				using( ChooseObject dlg = new ChooseObject( ChooseObject.TYPE.CLASS, classname.Text ) )
				{
					string cls = dlg.ShowDialog();
					if( cls != null )
					{
						classname.Text = cls;
						// The explicit call covers a chosen name equal to the current text, for
						// which setting Text raises no TextChanged.
						classname_TextChanged( this, null );
					}
				}
			}
		}

		// 'Browse' button pressed event.
		//
		private void choose_function_Click(object sender, System.EventArgs e)
		{
			if( current_exception != null && Globals.app.Solution != null )
			{
				using( ChooseObject dlg = new ChooseObject( ChooseObject.TYPE.FUNCTION, functionname.Text ) )
				{
					string fun = dlg.ShowDialog();
					if( fun != null )
					{
						functionname.Text = fun;
						functionname_TextChanged( this, null );
					}
				}
			}
		}

		// 'disable_all' toggling event.
		//
		private void disable_all_CheckedChanged(object sender, System.EventArgs e)
		{
			// The parent decides whether the toggle takes effect. Enabled and the parent's seh
			// flag change only when the state actually flips.
			if( parent.Process_disable_all_CheckedChanged( disable_all.Checked ) )
			{
				bool enable = !disable_all.Checked;
				if( Enabled != enable )
				{
					Enabled = enable;
					parent.seh.Enabled = enable;
				}
			}
		}

		// Recursevly fill the 'tree' control with exception names.
		//
		private void FillExceptions()
		{
			try
			{
				exceptions_tree.BeginUpdate();

				RegistryKey key;
				// Each subkey under this key is a category. Its children become top-level nodes,
				// while the category itself gets no node. Any error, such as a missing key, is
				// swallowed, leaving whatever was built so far, and EndUpdate always runs.
				using( RegistryKey exception_key = Registry.LocalMachine.OpenSubKey( Globals.app.RegistryRoot + @"\AD7Metrics\Exception" ) )
					foreach( string subkey_name in exception_key.GetSubKeyNames() )
					{
						key = exception_key.OpenSubKey( subkey_name );
						try
						{
							exceptions_tree.Nodes.AddRange( FillExceptions( key ) );
						}
						finally
						{
							if( key != null )
								((IDisposable) key).Dispose();
						}
					}

				// Each stored path is walked level by level by matching node text, and the deepest
				// match is expanded. A path with any part not found expands nothing.
				if( unfolded_exceptions != null )
					foreach( string unf_exc in unfolded_exceptions )
					{
						string[] parts = unf_exc.Split( exceptions_tree.PathSeparator[0] );
						TreeNodeCollection current = exceptions_tree.Nodes;
						TreeNode last = null;

						foreach( string part in parts )
						{
							// Reset for each part, so a failure at any level leaves last null.
							last = null;
							if( current == null )
								break;

							foreach( TreeNode nd in current )
								if( nd.Text == part )
								{
									last = nd;
									current = nd.Nodes;
									break;
								}

							if( last == null )
								break;
						}

						if( last != null )
							last.Expand();
					}
			}
			catch
			{
			}
			finally
			{
				exceptions_tree.EndUpdate();
			}
		}

		/// <summary>
		/// Builds one node per subkey, recursing into its subkeys. Missing Code or State values
		/// count as 0, and a value of another type fails the int cast and ends the outer fill.
		/// </summary>
		private static TreeNode[] FillExceptions( RegistryKey parent )
		{
			ArrayList children = new ArrayList();
			RegistryKey registry;

			foreach( string exc_name in parent.GetSubKeyNames() )
			{
				registry = parent.OpenSubKey( exc_name );
				try
				{
					TreeNode node = new TreeNode( exc_name );
					node.Tag = new ExceptionData( node.Text,
						(int) registry.GetValue( @"Code", 0 ), (int) registry.GetValue( @"State", 0 ) );

					node.Nodes.AddRange( FillExceptions( registry ) );
					children.Add( node );
				}
				finally
				{
					if( registry != null )
						((IDisposable) registry).Dispose();
				}
			}

			return (TreeNode[]) children.ToArray( typeof( TreeNode ) );
		}

		// Setup icons indicating parent's exceptions state.
		//
		private void SetupIcons()
		{
			try
			{
				exceptions_tree.BeginUpdate();

				// Top-level PARENT nodes resolve against BREAK.
				SetupIcons( exceptions_tree.Nodes, ExceptionData.STATE.BREAK, ExceptionData.STATE.BREAK );
			}
			catch
			{
			}
			finally
			{
				exceptions_tree.EndUpdate();
			}
		}

		private static void SetupIcons( TreeNodeCollection nodes, ExceptionData.STATE parent_handled_state,
			ExceptionData.STATE parent_nonhandled_state )
		{
			if( nodes == null )
				return;

			foreach( TreeNode node in nodes )
			{
				ExceptionData data = node.Tag as ExceptionData;
				ExceptionData.STATE handled_state = parent_handled_state;

				// Image indexes follow the constructor's icon order: 0 continue, 1 break, 2 parent
				// resolving to continue, 3 parent resolving to break. For example, a CONTINUE root
				// with a PARENT child and grandchild gives both of them icon 2 and an effective
				// CONTINUE.
				switch( data.handled_state )
				{
					case ExceptionData.STATE.BREAK:
						node.SelectedImageIndex = node.ImageIndex = 1;
						data.parent_handled_state = ExceptionData.STATE.BREAK;
						handled_state = ExceptionData.STATE.BREAK;
						break;
					case ExceptionData.STATE.CONTINUE:
						node.SelectedImageIndex = node.ImageIndex = 0;
						data.parent_handled_state = ExceptionData.STATE.CONTINUE;
						handled_state = ExceptionData.STATE.CONTINUE;
						break;
					case ExceptionData.STATE.PARENT:
						node.SelectedImageIndex = node.ImageIndex = parent_handled_state == ExceptionData.STATE.CONTINUE ? 2 : 3;
						data.parent_handled_state = parent_handled_state;
						break;
				}

				ExceptionData.STATE nonhandled_state = parent_nonhandled_state;

				// Same resolution for not-handled states, without icons.
				switch( data.nonhandled_state )
				{
					case ExceptionData.STATE.BREAK:
						data.parent_nonhandled_state = ExceptionData.STATE.BREAK;
						nonhandled_state = ExceptionData.STATE.BREAK;
						break;
					case ExceptionData.STATE.CONTINUE:
						data.parent_nonhandled_state = ExceptionData.STATE.CONTINUE;
						nonhandled_state = ExceptionData.STATE.CONTINUE;
						break;
					case ExceptionData.STATE.PARENT:
						data.parent_nonhandled_state = parent_nonhandled_state;
						break;
				}

				SetupIcons( node.Nodes, handled_state, nonhandled_state );
			}
		}

		// Store exceptions tree folded state in registry.
		//
		private void StoreExceptionFolds()
		{
			try
			{
				// Cleared first so a failed walk leaves null rather than an outdated list.
				unfolded_exceptions = null;

				ArrayList unfolded = new ArrayList();
				StoreExceptionFolds( exceptions_tree.Nodes, unfolded );
				unfolded_exceptions = (string[]) unfolded.ToArray( typeof( string ) );
			}
			catch
			{
			}
		}

		// Recursevly iterates thru a nodes collection looking for unfolded strings.
		//
		private static void StoreExceptionFolds( TreeNodeCollection nodes, ArrayList unfolded )
		{
			if( nodes == null )
				return;

			// Only expanded nodes that have children are recorded, and recursion goes only into
			// them. A node expanded inside a collapsed parent is therefore dropped, and each
			// recorded node's ancestors have their own entries.
			foreach( TreeNode node in nodes )
				if( node.Nodes != null && node.Nodes.Count > 0 )
					if( node.IsExpanded )
					{
						unfolded.Add( node.FullPath );

						StoreExceptionFolds( node.Nodes, unfolded );
					}
		}

		// Reset all exceptions to the original state.
		//
		public void ResetExceptionsState()
		{
			try
			{
				// Restores the registry-loaded states, then rebuilds the icons and effective
				// states from them. Errors are swallowed.
				ResetExceptionsState( exceptions_tree.Nodes );

				SetupIcons();
			}
			catch
			{
			}
		}

		// Iterate thru exceptions resetting state.
		//
		private static void ResetExceptionsState( TreeNodeCollection nodes )
		{
			if( nodes == null )
				return;

			foreach( TreeNode node in nodes )
			{
				ExceptionData data = node.Tag as ExceptionData;
				data.handled_state = data.orig_handled_state;
				data.nonhandled_state = data.orig_nonhandled_state;

				ResetExceptionsState( node.Nodes );
			}
		}

		// Pick all exceptions state.
		//
		public Hashtable GetExceptionsState()
		{
			try
			{
				Hashtable dict = new Hashtable();
				// Run first so the packed parent_ states are current. Returns null if anything
				// fails.
				SetupIcons();
				GetSetExceptionsState( dict, exceptions_tree.Nodes, false );

				return dict;
			}
			catch
			{
			}

			return null;
		}

		// Restore all exceptions state.
		//
		public void SetExceptionsState( Hashtable dict )
		{
			if( dict == null )
				return;

			try
			{
				GetSetExceptionsState( dict, exceptions_tree.Nodes, true );

				// The walk recomputes the parent_ fields from the restored states, replacing the
				// values just unpacked.
				SetupIcons();
			}
			catch
			{
			}
		}

		// Iterate all exceptions setting state in dictionary from control or vice versa.
		//
		public static void GetSetExceptionsState( Hashtable dict, TreeNodeCollection nodes, bool set )
		{
			if( nodes == null )
				return;

			foreach( TreeNode node in nodes )
			{
				ExceptionData exc_data = node.Tag as ExceptionData;
				// Key is the node text, "$" and the code in lowercase hex; for example "Foo" with
				// code 255 gives "Foo$ff". Nodes with equal text and code share one entry. The
				// value packs both current states into the low word and both parent_ states into
				// the high word, and the set branch unpacks them in the same order.
				if( !set )
					dict[node.Text + "$" + exc_data.code.ToString( "x" )] =
						Utils.MAKELONG( Utils.MAKEWORD( (sbyte) exc_data.handled_state, (sbyte) exc_data.nonhandled_state ),
						Utils.MAKEWORD( (sbyte) exc_data.parent_handled_state, (sbyte) exc_data.parent_nonhandled_state ) );
				else
				{
					object val;
					// Entries absent from dict leave the node as it is; a value that is not an int
					// fails the cast and is skipped.
					if( myHashtable.Get( dict, node.Text + "$" + exc_data.code.ToString( "x" ), out val ) )
						try
						{
							int i = (int) val;
							exc_data.handled_state = (ExceptionData.STATE) Utils.LOBYTE( Utils.LOWORD( i ) );
							exc_data.nonhandled_state = (ExceptionData.STATE) Utils.HIBYTE( Utils.LOWORD( i ) );

							exc_data.parent_handled_state = (ExceptionData.STATE) Utils.LOBYTE( Utils.HIWORD( i ) );
							exc_data.parent_nonhandled_state = (ExceptionData.STATE) Utils.HIBYTE( Utils.HIWORD( i ) );
						}
						catch
						{
						}
				}

				GetSetExceptionsState( dict, node.Nodes, set );
			}
		}

		// Add saved exception to the exceptions list.
		//
		private void AddListItem( ExceptionData2 exc, bool select )
		{
			// Other rules are appended at the end. A selection rule is inserted just above the
			// separator, which is created at index 0 if missing. For example, [S1, separator, A]
			// plus S2 becomes [S1, S2, separator, A].
			int index;
			if( exc.scope != SCOPE.SELECTION )
				index = exceptions_list.Items.Add( exc, exc.enabled ? CheckState.Checked : CheckState.Unchecked );
			else
			{
				index = exceptions_list.Items.IndexOf( separator );
				if( index == -1 )
				{
					index = 0;
					exceptions_list.Items.Insert( index, separator );
				}

				exceptions_list.Items.Insert( index, exc );
				// Goes through exceptions_list_ItemCheck, which forces a selection rule to
				// checked.
				exceptions_list.SetItemChecked( index, exc.enabled );
			}

			// Selecting fires SelectedIndexChanged, which makes the item current.
			if( select )
				exceptions_list.SelectedIndex = index;
		}

		// Update wild cards setting.
		//
		private void Update()
		{
			// Repaints only the current rule's row so its text reflects edits. If the rule is not
			// in the list, IndexOf is -1, the rectangle lookup throws, and the whole list
			// repaints.
			if( current_exception != null )
			{
				try
				{
					exceptions_list.Invalidate( exceptions_list.GetItemRectangle( exceptions_list.Items.IndexOf( current_exception ) ) );
				}
				catch
				{
					exceptions_list.Invalidate();
				}
			}
		}

		// Commit tooltips.
		//
		private void UpdateTooltips()
		{
			UpdateTooltip( tooltips2, exception_name );
			UpdateTooltip( tooltips2, filename );
			UpdateTooltip( tooltips2, classname );
			UpdateTooltip( tooltips2, functionname );
			UpdateTooltip( tooltips2, selectionname );
		}

		// Update tooltip for control textbox.Text if Text width is larger than textbox width.
		//
		private static void UpdateTooltip( ToolTip tooltip, TextBox control )
		{
			if( control.Handle.ToInt32() == 0 )
			{
				tooltip.SetToolTip( control, control.Text ); // don't wake up control...
				return;
			}

			// Text measuring wider than the box width less 6 pixels gets a tooltip with the full
			// text; otherwise the tooltip is cleared.
			using( Graphics g = Graphics.FromHwnd( control.Handle ) )
			{
				if( control.Width - 6 < g.MeasureString( control.Text, control.Font != null ? control.Font : DefaultFont ).ToSize().Width )
					tooltip.SetToolTip( control, control.Text );
				else
					tooltip.SetToolTip( control, "" );
			}
		}

		// Commit exception setup change.
		//
		private void UpdateCurrentException( ExceptionData2 exc )
		{
			// Set first, so the handlers fired by the control writes below act on this rule and
			// mostly write back its own values.
			current_exception = exc;

			if( exc != null )
			{
				bool selection = current_exception.scope == SCOPE.SELECTION;

				// For example, "System.IO.IOException" gives 3.
				current_exception.path_len = !selection ? exc.name.Split( '.' ).Length : 0;

				wild_left.Maximum = exc.wild_left_max != 0 ? exc.wild_left_max : exc.path_len;
				wild_left.Value = exc.wild_left_pos;
				wild_left.Enabled = exc.wild_left_enabled;

				wild_right.Maximum = exc.wild_right_max != 0 ? exc.wild_right_max : exc.path_len;
				wild_right.Value = exc.wild_right_pos;
				wild_right.Enabled = exc.wild_right_enabled;

				// Set before the text so exception_name_TextChanged ignores the write for
				// read-only cases. The text is written only when it differs, which avoids
				// re-entering this method.
				exception_name.ReadOnly = selection || !(wild_left.Value + wild_right.Value == 0);
				if( exception_name.Text != exc.wildcarded_name )
					exception_name.Text = exc.wildcarded_name;

				dont_log.Enabled = !selection;
				dont_log.Checked = exc.dont_log;

				capture_vars.Enabled = !selection;
				capture_vars.Checked = exc.capture_vars;

				break_or_continue.Enabled = !selection;
				break_or_continue.SelectedIndex = (int) current_exception.state;

				add_exception.Enabled = !selection;
				remove_exception.Enabled = !selection;

				in_file.Enabled = !selection;
				in_file.Checked = current_exception.scope == SCOPE.FILE;
				// The direct calls sync the dependent controls even when Checked did not change
				// and raised no event.
				in_file_CheckedChanged( this, null );

				filename.Text = current_exception.scope_file;
				filename_TextChanged( this, null );

				in_class.Enabled = !selection;
				in_class.Checked = current_exception.scope == SCOPE.CLASS;
				in_class_CheckedChanged( this, null );

				classname.Text = current_exception.scope_class;
				classname_TextChanged( this, null );

				in_function.Enabled = !selection;
				in_function.Checked = current_exception.scope == SCOPE.FUNCTION;
				in_function_CheckedChanged( this, null );

				functionname.Text = current_exception.scope_function;
				functionname_TextChanged( this, null );

				// Selection rules enable only their own radio, so all their other fields stay
				// read-only.
				in_selection.Enabled = selection;
				in_selection.Checked = selection;
				in_selection_CheckedChanged( this, null );
				
				selectionname.Text = current_exception.scope_selection;
			}
			else
			{
				// Neutral disabled values. The handlers called below see a null current_exception
				// and only adjust controls. Index 1 matches the CONTINUE default of a new rule.
				exception_name.ReadOnly = true;
				exception_name.Text = "";

				wild_left.Value = 0;
				wild_left.Maximum = 10;
				wild_left.Enabled = false;

				wild_right.Value = 0;
				wild_right.Maximum = 10;
				wild_right.Enabled = false;

				dont_log.Enabled = false;
				dont_log.Checked = false;

				capture_vars.Enabled = false;
				capture_vars.Checked = false;

				break_or_continue.Enabled = false;
				break_or_continue.SelectedIndex = 1;

				add_exception.Enabled = false;
				remove_exception.Enabled = false;

				in_file.Enabled = false;
				in_file.Checked = false;
				in_file_CheckedChanged( this, null );

				filename.Text = "";
				filename.ForeColor = DefaultForeColor;

				in_class.Enabled = false;
				in_class.Checked = false;
				in_class_CheckedChanged( this, null );

				classname.Text = "";

				in_function.Enabled = false;
				in_function.Checked = false;
				in_function_CheckedChanged( this, null );

				functionname.Text = "";

				in_selection.Enabled = false;
				in_selection.Checked = false;
				in_selection_CheckedChanged( this, null );

				selectionname.Text = "";
			}

			UpdateTooltips();
		}

		// Update listbox items when loading/unloading selection.
		//
		internal void SubmitSelectionExceptionsChanges( string filename, SmartExceptions.ExceptionBlock[] old,
			SmartExceptions.ExceptionBlock[] @new )
		{
			if( old == null )
				old = new SmartExceptions.ExceptionBlock[] {};

			// Removes every selection rule from this file, clearing the editor if the current rule
			// is among them. The index advances only when nothing was removed.
			int i = 0;
			while( i < exceptions_list.Items.Count )
			{
				ExceptionData2 exc = exceptions_list.Items[i] as ExceptionData2;

				if( exc != null && exc.scope == SCOPE.SELECTION && exc.selection.filename == filename )
				{
					if( current_exception == exc )
						UpdateCurrentException( null );

					exceptions_list.Items.RemoveAt( i );
				}
				else
					i++;
			}

			// This compares references, which holds because AddListItem inserts this same
			// constant. A separator at index 0 has no selection rules above it and is dropped.
			if( exceptions_list.Items.Count > 0 && exceptions_list.Items[0] == separator )
				exceptions_list.Items.RemoveAt( 0 );

			// Re-adds the file's new blocks, recreating the separator as needed.
			foreach( SmartExceptions.ExceptionBlock exc in @new )
				AddListItem( new ExceptionData2( exc ), false );
		}
	}
}
