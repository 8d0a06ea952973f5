/*
 * A dialog for adding or editing a favourite: the user picks its kind with radio buttons, types a
 * name, and either pulls the current article from the MSDN contents window or browses for a file.
 * On OK it fills the public url field from the chosen type, name, path and expand flag. The
 * registry-backed fields type and last_path are restored before the controls are built and stored
 * again when the form is disposed. Every radio, text or fetch change runs UpdateGUI, which picks
 * the visible path box and gates OK. UpdateGUI also runs timer_Tick, which the 200 ms timer
 * repeats, to enable the fetch button.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using eldanix;
using EnvDTE;

namespace SmartHelp3.HelpLayoutRecorderExtension
{
	internal class AddFavorite : FormNearCursor
	{
		// controls
		private System.Windows.Forms.RadioButton msdn;
		private System.Windows.Forms.RadioButton htmlhelp;
		private System.Windows.Forms.RadioButton winhelp;
		private System.Windows.Forms.RadioButton document;
		private System.Windows.Forms.RadioButton sourcefile;
		private System.Windows.Forms.RadioButton tool;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox name;
		private System.Windows.Forms.TextBox file;
		/// <summary>
		/// Read-only path box used only for the MSDN type; it sits at the same location as file,
		/// and UpdateGUI shows exactly one of the two.
		/// </summary>
		private System.Windows.Forms.TextBox file_ro;
		/// <summary>
		/// Counts only for MSDN favourites; ok_Click passes false for any other type.
		/// </summary>
		public System.Windows.Forms.CheckBox expand;
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private System.Windows.Forms.RadioButton browseinfofile;
		private System.Windows.Forms.Button get_from_MSDN;
		/// <summary>
		/// Polls every 200 ms so the fetch button follows whether MSDN syncing is currently
		/// available.
		/// </summary>
		private System.Windows.Forms.Timer timer;
		private System.Windows.Forms.ToolTip tooltip;
		private System.ComponentModel.IContainer components;


		// konstruuj z url
		public AddFavorite(bool modify, URL.Types type, String name, String file) : this(modify, type)
		{
			// The chained constructor has already checked the radio for type; setting these texts
			// fires TextChanged, so OK is re-evaluated with the filled values.
			this.name.Text = name;
			switch(type)
			{
			// An MSDN path can only come from the contents window, so it goes to the read-only
			// box.
			case URL.Types.MSDN: file_ro.Text = file;	break;
			default:			 this.file.Text = file; break;
			}
		}


		// result
		public URL url = new URL();



		// SETTINGS
		
			// keep in registry
		[SaveInRegistry()]
		URL.Types type = URL.Types.MSDN;	// default type


		// STATE

			// path to last opened dlg
		[SaveInRegistry]
		String last_path = "";


		// konstruktor, ktory pobiera obecnie wybrany typ
		public AddFavorite(bool modify, URL.Types type)
		{
			// Restore runs first so the registry values are in place, but the argument then
			// overrides the restored type.
			RegistryStore.Restore(this);
			InitializeComponent();
			if(modify) Text = "Modify favourite";
			this.type = type;

			// check type
			try
			{
				// Indexing by (int)type ties this array's order to the numeric values of
				// URL.Types; a value outside the seven entries throws and falls back to MSDN.
				RadioButton[] t = { msdn, htmlhelp, winhelp, document, browseinfofile, sourcefile, tool };
				// Checking a radio fires its CheckedChanged handler, which sets type again and
				// refreshes the GUI.
				t[(int)type].Checked = true;
			}
			catch
			{ msdn.Checked = true; }
			UpdateGUI();
		}


		// konstruktor, w ktorym tworzony jest nowa url
		public AddFavorite()
		{
			RegistryStore.Restore(this);
			InitializeComponent();

			// check type
			try
			{
				// Uses the type restored from the registry, so a new favourite starts with the
				// kind chosen last time.
				RadioButton[] t = { msdn, htmlhelp, winhelp, document, browseinfofile, sourcefile, tool, };
				t[(int)type].Checked = true;
			}
			catch
			{ msdn.Checked = true; }
			UpdateGUI();
		}




		// zapisz opcje przy zamykaniu okna
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Persists type and last_path for the next time the dialog opens; this happens
				// only on an explicit dispose.
				RegistryStore.Store(this);
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}


		#region Windows Form Designer generated code
		//-------------------------------------------------------------------
		private void InitializeComponent()
			{
			this.components = new System.ComponentModel.Container();
			// ikona okna
			ResourceManager r = new System.Resources.ResourceManager(typeof(AddFavorite));

			this.msdn = new System.Windows.Forms.RadioButton();
			this.htmlhelp = new System.Windows.Forms.RadioButton();
			this.winhelp = new System.Windows.Forms.RadioButton();
			this.document = new System.Windows.Forms.RadioButton();
			this.sourcefile = new System.Windows.Forms.RadioButton();
			this.tool = new System.Windows.Forms.RadioButton();
			this.get_from_MSDN = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.name = new System.Windows.Forms.TextBox();
			this.file = new System.Windows.Forms.TextBox();
			this.file_ro = new System.Windows.Forms.TextBox();
			this.expand = new System.Windows.Forms.CheckBox();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.browseinfofile = new System.Windows.Forms.RadioButton();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.tooltip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// msdn
			// 
			this.msdn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.msdn.Location = new System.Drawing.Point(7, 8);
			this.msdn.Name = "msdn";
			this.msdn.Size = new System.Drawing.Size(77, 22);
			this.msdn.TabIndex = 0;
			this.msdn.Text = "&MSDN";
			this.msdn.CheckedChanged += new System.EventHandler(this.msdn_CheckedChanged);
			// 
			// htmlhelp
			// 
			this.htmlhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.htmlhelp.Location = new System.Drawing.Point(7, 30);
			this.htmlhelp.Name = "htmlhelp";
			this.htmlhelp.Size = new System.Drawing.Size(95, 23);
			this.htmlhelp.TabIndex = 1;
			this.htmlhelp.Text = "&HTML help";
			this.htmlhelp.CheckedChanged += new System.EventHandler(this.htmlhelp_CheckedChanged);
			// 
			// winhelp
			// 
			this.winhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.winhelp.Location = new System.Drawing.Point(7, 53);
			this.winhelp.Name = "winhelp";
			this.winhelp.Size = new System.Drawing.Size(84, 23);
			this.winhelp.TabIndex = 2;
			this.winhelp.Text = "&Win help";
			this.winhelp.CheckedChanged += new System.EventHandler(this.winhelp_CheckedChanged);
			// 
			// document
			// 
			this.document.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.document.Location = new System.Drawing.Point(7, 76);
			this.document.Name = "document";
			this.document.Size = new System.Drawing.Size(95, 22);
			this.document.TabIndex = 3;
			this.document.Text = "&Document";
			this.document.CheckedChanged += new System.EventHandler(this.document_CheckedChanged);
			// 
			// sourcefile
			// 
			this.sourcefile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.sourcefile.Location = new System.Drawing.Point(7, 121);
			this.sourcefile.Name = "sourcefile";
			this.sourcefile.Size = new System.Drawing.Size(95, 23);
			this.sourcefile.TabIndex = 5;
			this.sourcefile.Text = "&Source file";
			this.sourcefile.CheckedChanged += new System.EventHandler(this.sourcefile_CheckedChanged);
			// 
			// tool
			// 
			this.tool.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.tool.Location = new System.Drawing.Point(7, 144);
			this.tool.Name = "tool";
			this.tool.Size = new System.Drawing.Size(128, 23);
			this.tool.TabIndex = 6;
			this.tool.Text = "&Tool (executable)";
			this.tool.CheckedChanged += new System.EventHandler(this.tool_CheckedChanged);
			// 
			// get_from_MSDN
			// 
			this.get_from_MSDN.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.get_from_MSDN.Location = new System.Drawing.Point(124, 53);
			this.get_from_MSDN.Name = "get_from_MSDN";
			this.get_from_MSDN.Size = new System.Drawing.Size(103, 45);
			this.get_from_MSDN.TabIndex = 9;
			this.get_from_MSDN.Text = "&Get from the MSDN page";
			this.get_from_MSDN.Click += new System.EventHandler(this.get_from_MSDN_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(135, 19);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(92, 22);
			this.label1.TabIndex = 7;
			this.label1.Text = "Name:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// name
			// 
			this.name.Location = new System.Drawing.Point(234, 19);
			this.name.Name = "name";
			this.name.Size = new System.Drawing.Size(182, 20);
			this.name.TabIndex = 8;
			this.name.Text = "";
			this.name.TextChanged += new System.EventHandler(this.name_TextChanged);
			// 
			// file
			// 
			this.file.Location = new System.Drawing.Point(234, 64);
			this.file.Name = "file";
			this.file.Size = new System.Drawing.Size(182, 20);
			this.file.TabIndex = 11;
			this.file.Text = "";
			this.file.TextChanged += new System.EventHandler(this.file_TextChanged);
			// 
			// file_ro
			// 
			this.file_ro.Location = new System.Drawing.Point(234, 64);
			this.file_ro.Name = "file_ro";
			this.file_ro.ReadOnly = true;
			this.file_ro.Size = new System.Drawing.Size(182, 20);
			this.file_ro.TabIndex = 10;
			this.file_ro.Text = "";
			this.file_ro.TextChanged += new System.EventHandler(this.file_TextChanged);
			// 
			// expand
			// 
			this.expand.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.expand.Location = new System.Drawing.Point(329, 95);
			this.expand.Name = "expand";
			this.expand.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.expand.Size = new System.Drawing.Size(84, 22);
			this.expand.TabIndex = 12;
			this.expand.Text = "&Expand";
			this.tooltip.SetToolTip(this.expand, "If an article\'s tree-node has children, you can decide whether it will be expanded or not.");
			this.expand.CheckedChanged += new System.EventHandler(this.expand_CheckedChanged);
			// 
			// ok
			// 
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.ok.Location = new System.Drawing.Point(256, 155);
			this.ok.Name = "ok";
			this.ok.Size = new System.Drawing.Size(68, 23);
			this.ok.TabIndex = 13;
			this.ok.Text = "OK";
			this.ok.Click += new System.EventHandler(this.ok_Click);
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cancel.Location = new System.Drawing.Point(340, 155);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(68, 23);
			this.cancel.TabIndex = 14;
			this.cancel.Text = "Cancel";
			this.cancel.Click += new System.EventHandler(this.cancel_Click);
			// 
			// browseinfofile
			// 
			this.browseinfofile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.browseinfofile.Location = new System.Drawing.Point(7, 98);
			this.browseinfofile.Name = "browseinfofile";
			this.browseinfofile.Size = new System.Drawing.Size(117, 23);
			this.browseinfofile.TabIndex = 4;
			this.browseinfofile.Text = "&Browse info file";
			this.browseinfofile.CheckedChanged += new System.EventHandler(this.browseinfofile_CheckedChanged);
			// 
			// timer
			// 
			this.timer.Enabled = true;
			this.timer.Interval = 200;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// AddFavorite
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(421, 186);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.expand,
																		  this.name,
																		  this.label1,
																		  this.get_from_MSDN,
																		  this.msdn,
																		  this.htmlhelp,
																		  this.winhelp,
																		  this.document,
																		  this.browseinfofile,
																		  this.sourcefile,
																		  this.tool,
																		  this.file,
																		  this.file_ro,
																		  this.ok,
																		  this.cancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(r.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddFavorite";
			this.ShowInTaskbar = false;
			this.Text = "Add favourite";
			this.ResumeLayout(false);

		}
		//-------------------------------------------------------------------
		#endregion


		// OK pressed
		private void ok_Click(object sender, System.EventArgs e)
		{
			// The path comes from whichever box the current type shows, so text typed in the
			// hidden box is ignored.
			url.Construct(type, name.Text, type == URL.Types.MSDN ? file_ro.Text : file.Text, (expand.Checked && type == URL.Types.MSDN));
			DialogResult = DialogResult.OK;
			Close();
		}

		// cancel pressed
		private void cancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		// msdn
		private void msdn_CheckedChanged(object sender, System.EventArgs e)
		{
			// The handler also runs when the radio is unchecked; type then stays as set by the
			// newly checked radio, and only the refresh happens.
			if(msdn.Checked) type = URL.Types.MSDN;
			UpdateGUI();
		}

		// chm
		private void htmlhelp_CheckedChanged(object sender, System.EventArgs e)
		{
			if(htmlhelp.Checked) type = URL.Types.HTMLHELP;
			UpdateGUI();
		}

		// hlp
		private void winhelp_CheckedChanged(object sender, System.EventArgs e)
		{
			if(winhelp.Checked) type = URL.Types.WINHELP;
			UpdateGUI();
		}

		// document
		private void document_CheckedChanged(object sender, System.EventArgs e)
		{
			if(document.Checked) type = URL.Types.DOC;
			UpdateGUI();
		}

		// bsc
		private void browseinfofile_CheckedChanged(object sender, System.EventArgs e)
		{
			if(browseinfofile.Checked) type = URL.Types.BROWSE;
			UpdateGUI();
		}


		// source
		private void sourcefile_CheckedChanged(object sender, System.EventArgs e)
		{
			if(sourcefile.Checked) type = URL.Types.SOURCE;
			UpdateGUI();
		}


		// tool
		private void tool_CheckedChanged(object sender, System.EventArgs e)
		{
			if(tool.Checked) type = URL.Types.TOOL;
			UpdateGUI();
		}

		// text changed
		private void name_TextChanged(object sender, System.EventArgs e)
		{
			UpdateGUI();
		}

		private void file_TextChanged(object sender, System.EventArgs e)
		{
			UpdateGUI();
		}

		/// <summary>
		/// One button serves both modes: for MSDN it reads the selected contents item, for other
		/// types it opens a file dialog.
		/// </summary>
		private void get_from_MSDN_Click(object sender, System.EventArgs e)
		{
			String defExt=null;
			String filter=null;
			String title=null;
			bool show_dlg = true;

			switch(type)
			{
			case URL.Types.MSDN:
				{
					MSDN msdn = new MSDN();
						// uzyskaj wielkosc okna i zapisz ja w rejestrze
					StringCollection sc = msdn.GetLayout();
					// The window layout taken just before is put back only when Locate succeeds.
					if(msdn.Locate()) // the correct url is LOCATED in MSDN (not chosen in the touched tree)
					{
						// automatycznie wstaw nazwe artykulu/folderu do pola edycji
						URL url = msdn.GetSelectedItem();
						// The string "Error" marks an item that could not be read, leaving the
						// fields unchanged.
						if(url.ToString() != "Error")
						{
							name.Text = url.GetName();
							file_ro.Text = url.GetPath();
							expand.Checked = url.GetExpand();
							// UpdateGUI keeps this enabled state while the type stays MSDN.
							expand.Enabled = msdn.IsSelectedItemExpandable();
							UpdateGUI();
						}
							// przywroc wielkosc okna
						msdn.SetLayout(sc);
					}
				}
				// MSDN never opens a file dialog, whether or not an item was found.
				show_dlg = false;
				break;
			case URL.Types.HTMLHELP:
				defExt="chm";
				filter="Compiled HTML Help Files (*.chm)|*.chm|All Files (*.*)|*.*||";
				title="Select HTML help file";
				break;

			case URL.Types.WINHELP:
				defExt="hlp";
				filter="Help Files (*.hlp)|*.hlp|All Files (*.*)|*.*||";
				title="Select Win help file";
				break;

			case URL.Types.DOC:
				defExt=null;
				filter="All Documents|*.txt; *.doc; *.htm; *.html; *.mht; *.pdf|Text Files (*.txt; *.doc)|*.txt; *.doc|Web Pages (*.htm; *.html)|*.htm; *.html|Web Archives (*.mht)|*.mht|Adobe Acrobat Documents (*.pdf)|*.pdf|All Files (*.*)|*.*||";
				title="Select document";
				break;

			case URL.Types.BROWSE:
				defExt="bsc";
				filter="Browse Info Files (*.bsc)|*.bsc|All Files (*.*)|*.*||";
				title="Select Browse info file";
				break;

			case URL.Types.SOURCE:
				defExt="cpp";		// can be changed later
				filter=
"C++ Files (*.cpp; *.c; *.cxx; *.cc; *.tli; *.tlh; *.hpp; *.h; *.hxx; *.hh; *.inl; *.rc; *.idl; *.asm; *.inc)|*.cpp; *.c; *.cxx; *.cc; *.tli; *.tlh; *.hpp; *.h; *.hxx; *.hh; *.inl; *.rc; *.idl; *.asm; *.inc" +
"|Native Web files (*.srf; *.htm; *.html; *.xml; *.gif; *.jpg; *.png; *.css)|*.srf; *.htm; *.html; *.xml; *.gif; *.jpg; *.png; *.css" +
"|Crystal Reports (*.rpt)|*.rpt" +
"|Common Database Files (*.sql; *.dtq; *.tab; *.kci; *.fky; *.ext; *.prc; *.viw; *.trg; *.usr; *.udf; *.dbs; *.udt; *.lgn; *.rul; *.def; *.dat)|*.sql; *.dtq; *.tab; *.kci; *.fky; *.ext; *.prc; *.viw; *.trg; *.usr; *.udf; *.dbs; *.udt; *.lgn; *.rul; *.def; *.dat" +
"|Policy Files (*.tdl)|*.tdl" +
"|C# Files (*.cs)|*.cs" +
"|VB Files (*.vb)|*.vb" +
"|Data Class Files (*.xml)|*.xml" +
"|Common Web Files (*.htm; *.html; *.aspx; *.ascx; *.asp; *.xml; *.htc; *.hta; *.stm; *.sct; *.htx; *.shtml; *.css; *.alx; *.config)|*.htm; *.html; *.aspx; *.ascx; *.asp; *.xml; *.htc; *.hta; *.stm; *.sct; *.htx; *.shtml; *.css; *.alx; *.config" + 
"|Global Server Files (*.asa)|*.asa" +
"|Script Files (*.vbs; *.js; *.wsf)|*.vbs; *.js; *.wsf" +
"|Resource Files (*.rc; *.rct; *.res)|*.rc; *.rct; *.res" +
"|Source Browser Files (*.bsc)|*.bsc" +
"|Macro Project Files (*.vsmacros; *.vsmproj)|*.vsmacros; *.vsmproj" + 
"|Text Files (*.txt)|*.txt" + 
"|Image Files (*.bmp; *.dib; *.gif; *.jpg; *.png;*.jpe*; *.ico; *.cur)|*.bmp; *.dib; *.gif; *.jpg; *.png;*.jpe*; *.ico; *.cur" +
"|All Files (*.*)|*.*||";
				title="Select source file";
				break;

			case URL.Types.TOOL:
				// Leaves defExt, filter and title null so the executable defaults below are filled
				// in.
				break;


			default:
				// Any other type gets neither the MSDN fetch nor a dialog.
				show_dlg = false;
				break;
			}
			
			if(show_dlg)
			{
				// default: tool
				if(defExt==null && filter==null && title==null)
				{
					defExt="exe";
					filter="Executable Files (*.exe; *.cmd; *.bat; *.wsh)|*.exe; *.cmd; *.bat; *.wsh|All Files (*.*)|*.*||";
					title="Select tool";
				}

				OpenFileDialog dlg = new OpenFileDialog();
				try
				{
					// init
					dlg.DefaultExt = defExt;
					// An empty last_path leaves the dialog at its default folder.
					if(last_path != null && last_path.Length > 0) dlg.InitialDirectory = last_path;
					// Pre-selects the current path so re-browsing starts from it.
					dlg.FileName = file.Text;
					dlg.Filter = filter;
					dlg.Title = title;

					// get file
					if(dlg.ShowDialog() == DialogResult.OK)
					{
						String fn = dlg.FileName;
						file.Text = fn;
						// Remembered for the next browse and stored in the registry on dispose.
						last_path = System.IO.Path.GetDirectoryName(fn);

						// fill the name box if it is empty
						if(name.Text.Length == 0 && fn.Length > 0)
						{
							// For example, picking C:\docs\guide.pdf with an empty name sets the
							// name to "guide" and selects it for editing.
							name.Text = System.IO.Path.GetFileNameWithoutExtension(fn);
							name.Focus();
							name.SelectAll();
						}
					}
				}
				finally
				{ dlg.Dispose(); }
			}


		// Runs after either branch so the OK state matches the new name and path.
		UpdateGUI();
		}


		private void expand_CheckedChanged(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// For MSDN the fetch button is enabled only while the IDE reports Help.SyncContents as
		/// available; file types can always browse.
		/// </summary>
		private void timer_Tick(object sender, System.EventArgs e)
		{
			// only for MSDN
			if(type == URL.Types.MSDN)
				get_from_MSDN.Enabled = Globals.app.Commands.Item("Help.SyncContents", -1).IsAvailable;
			else
				// file
				get_from_MSDN.Enabled = true;
		}


		// update the enabled state of ok button
		private void UpdateGUI()
		{
			// ok button
			ok.Enabled	  = (name.Text.Length > 0) && (type == URL.Types.MSDN ? file_ro.Text : file.Text).Length > 0;


			if(type == URL.Types.MSDN)	// MSDN TYPE
			{
				// Each switch back to MSDN (expand was hidden) enables expand again, undoing any
				// disable left by an earlier fetch; other refreshes keep what the fetch set.
				if(!expand.Visible) expand.Enabled = true;
				expand.Visible = true;
				file_ro.Visible = true;
				file.Visible = false;
				get_from_MSDN.Text = "&Get from the MSDN page";
			} 

			else
			{	// NON-MSDN TYPE
				// Hiding expand here lets the next switch to MSDN re-enable it.
				expand.Visible = false;

				// set up a text box
				file.Visible = true;
				file_ro.Visible = false;
				// The same button becomes a browse button for file-based types.
				get_from_MSDN.Text = "Bro&wse...";
			}

			// call timer function explicite to update the 'get from MSDN' button
			timer_Tick(this, null);
		}



	}
}
