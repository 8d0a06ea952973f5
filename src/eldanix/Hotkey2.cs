using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Keys = System.Windows.Forms.Keys;

namespace eldanix
{
	[ComVisible(false)]
	public class Hotkey2: UserControl
	{
		// User can set a hotkey by typing sequence of keys
		// in the Hotkey control.

		// For a hotkey [Ctrl + F5], the behaviors of the Hotkey control are
		// - If the selection is at head, user can type new hotkey using key
		//   [F8]. The hotkey will be set to [Ctrl + F8]
		// - If the selection is not at head, user has two
		//   options. To override, use key [F2] and the hotkey
		//   will be set to [Ctrl + F2].
		//   To add, use key [F2] and the hotkey will be set to
		//   [Ctrl+F5, Ctrl+F2].
		//   In this case, the hotkey control has to be configured
		//   to accept a sequence of hotkeys.

		// This control UI looks complicated. But, the
		// selection is always at either head or
		// at the previously selected position.

		// Key mappings
		static Hotkey2()
		{
			// Keys.OemPipe and Keys.OemBackslash both map to "\\". Parsing that text gives back
			// the same string whichever key was meant, because only the string is stored in a
			// hotkey.
			keymappings_template = new myHashtable(typeof(Keys), typeof(string), new object[]{
				Keys.A, "A",
				Keys.B, "B",
				Keys.C, "C",
				Keys.D, "D",
				Keys.E, "E",
				Keys.F, "F",
				Keys.G, "G",
				Keys.H, "H",
				Keys.I, "I",
				Keys.J, "J",
				Keys.K, "K",
				Keys.L, "L",
				Keys.M, "M",
				Keys.N, "N",
				Keys.O, "O",
				Keys.P, "P",
				Keys.Q, "Q",
				Keys.R, "R",
				Keys.S, "S",
				Keys.T, "T",
				Keys.U, "U",
				Keys.V, "V",
				Keys.W, "W",
				Keys.X, "X",
				Keys.Y, "Y",
				Keys.Z, "Z",
				Keys.D0, "0",
				Keys.D1, "1",
				Keys.D2, "2",
				Keys.D3, "3",
				Keys.D4, "4",
				Keys.D5, "5",
				Keys.D6, "6",
				Keys.D7, "7",
				Keys.D8, "8",
				Keys.D9, "9",
				Keys.F1, "F1",
				Keys.F2, "F2",
				Keys.F3, "F3",
				Keys.F4, "F4",
				Keys.F5, "F5",
				Keys.F6, "F6",
				Keys.F7, "F7",
				Keys.F8, "F8",
				Keys.F9, "F9",
				Keys.F10, "F10",
				Keys.F11, "F11",
				Keys.F12, "F12",
				Keys.F13, "F13",
				Keys.F14, "F14",
				Keys.F15, "F15",
				Keys.F16, "F16",
				Keys.F17, "F17",
				Keys.F18, "F18",
				Keys.F19, "F19",
				Keys.F20, "F20",
				Keys.F21, "F21",
				Keys.F22, "F22",
				Keys.F23, "F23",
				Keys.F24, "F24",
				Keys.Oemtilde, "`",
				Keys.OemMinus, "-",
				Keys.Oemplus, "+",
				Keys.Back, "Bkspce",
				Keys.OemOpenBrackets, "[",
				Keys.OemCloseBrackets, "]",
				Keys.OemSemicolon, ";",
				Keys.OemQuotes, "'",
				Keys.OemPipe, "\\",
				Keys.Oemcomma, ",",
				Keys.OemPeriod, ".",
				Keys.OemQuestion, "/",
				Keys.OemBackslash, "\\",
				Keys.Tab, "Tab",
				Keys.Enter, "Enter",
				Keys.Pause, "Break",
				Keys.Insert, "Insert",
				Keys.Delete, "Delete",
				Keys.Home, "Home",
				Keys.End, "End",
				Keys.PageUp, "PgUp",
				Keys.PageDown, "PgDn",
				Keys.Up, "Up Arrow",
				Keys.Down, "Down Arrow",
				Keys.Left, "Left Arrow",
				Keys.Right, "Right Arrow",
				Keys.Divide, "Num /",
				Keys.Multiply, "Num *",
				Keys.Subtract, "Num -",
				Keys.Add, "Num +",
				Keys.Decimal, "Num .",
				Keys.NumPad0, "Num 0",
				Keys.NumPad1, "Num 1",
				Keys.NumPad2, "Num 2",
				Keys.NumPad3, "Num 3",
				Keys.NumPad4, "Num 4",
				Keys.NumPad5, "Num 5",
				Keys.NumPad6, "Num 6",
				Keys.NumPad7, "Num 7",
				Keys.NumPad8, "Num 8",
				Keys.NumPad9, "Num 9"
			});
		}

		protected override void Dispose(bool disposing){
			if(disposing && components != null)
				components.Dispose();
			
			base.Dispose(disposing);
		}

		#region Hotkey control

		public Hotkey2(){
			InitializeComponent();

			allow_sequence = true;
			// Starts with an empty sequence, which is shown as "None".
			sequence = new Hotkey[]{};
			Update();
		}

		private void InitializeComponent(){
			this.box = new System.Windows.Forms.TextBox();
			this.context_menu = new System.Windows.Forms.ContextMenu();
			this.SuspendLayout();

			// box
			this.box.AcceptsReturn = true;
			this.box.AcceptsTab = true;
			this.box.AutoSize = false;
			this.box.ContextMenu = this.context_menu;
			this.box.Dock = System.Windows.Forms.DockStyle.Fill;
			this.box.Multiline = true;
			this.box.Name = "box";
			this.box.Size = new System.Drawing.Size(104, 24);
			this.box.TabIndex = 0;
			this.box.Text = "";
			this.box.WordWrap = false;
			this.box.KeyDown += new System.Windows.Forms.KeyEventHandler(this.box_KeyDown);
			this.box.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.box_KeyPress);
			this.box.MouseUp += new System.Windows.Forms.MouseEventHandler(this.box_MouseUp);

			// Hotkey2
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.box});
			this.Name = "Hotkey2";
			this.Size = new System.Drawing.Size(104, 24);

			this.ResumeLayout(false);
		}

		private void box_KeyDown(object sender, KeyEventArgs e)
		{
			Keys key = e.KeyCode;

			switch(key)
			{
				// Pressing a bare modifier changes nothing; modifiers only count together with a
				// mapped key, through e.Control, e.Shift and e.Alt.
				case Keys.ControlKey:
				case Keys.ShiftKey:
				case Keys.Menu:
					break;
				default:
					// Unsupported keys are not affected
					object temp;
					// A read-only control ignores every key. Keys missing from this control's own
					// keymappings copy are ignored, so removing an entry from it disables that key
					// here without touching other instances.
					if(box.ReadOnly || !myHashtable.Get(keymappings, key, out temp))
						break;
					string key_char = (string)temp;
					
					// Create hotkey
					Hotkey hotkey = new Hotkey(key_char, e.Control, e.Shift, e.Alt);

					// Overwrite or add
					bool overwrite;
					// One hotkey is replaced outright when sequences are off. With two hotkeys
					// there is always a choice, decided by where the caret sits.
					switch(sequence.Length)
					{
						case 0:  overwrite = true;
									break;
						case 1:  overwrite = !allow_sequence;
									break;
						default: overwrite = false;
									break;
					}

					// Appends only when not overwriting and the caret is past the head. With two
					// hotkeys, a click on the second selects it and the key replaces it, while a
					// caret at the very end or at the head starts over with one hotkey, so a
					// sequence never grows past two entries.
					if(!overwrite && box.SelectionStart != 0
						&& (sequence.Length <= 1 || box.SelectionStart != value.Length)) // allows sequence = [key1][key2|]
						sequence = new Hotkey[]{sequence[0], hotkey};
					else
						sequence = new Hotkey[]{hotkey};

					// Leaving the caret at the end lets the next key press add a second hotkey, or
					// start over after two.
					Update(SelectionPosition.BACK);
					OnHotkeyChanged();

					break;
			}
		}

		/// <summary>
		/// All typed text is swallowed, so the box text only ever changes through Update or the
		/// value setter.
		/// </summary>
		private void box_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Hotkey control ignores input text
			e.Handled = true;
		}

		/// <summary>
		/// Snaps the selection to a whole hotkey. With two hotkeys, a click inside the first
		/// selects both, e.g. "Ctrl+K, Ctrl+T" (front 0, mid 6, back 14) selects 0..14; a click
		/// from the separator onward selects from 6 to the end, which includes ", ".
		/// </summary>
		private void box_MouseUp(object sender, MouseEventArgs e)
		{
			// A hotkey or a sequence of hotkeys have to be selected
			// because the selection is meaningful.

			switch(sequence.Length){
				case 0:	box.SelectionStart = 0;
						break;
				case 1:	if(box.SelectionStart != GetPosition(SelectionPosition.BACK))
							box.SelectAll();
						break;
				default:int front = GetPosition(SelectionPosition.FRONT);				
						int mid = GetPosition(SelectionPosition.MID);
						int back = GetPosition(SelectionPosition.BACK);

						if(Utils.Between(front, box.SelectionStart, mid - 1))
							box.Select(front, back - front);
						else
							box.Select(mid, back - mid);
						break;
			}
		}		

		private void Update()
		{
			Update(SelectionPosition.NONE);
		}

		private void Update(SelectionPosition pos)
		{
			// Rewriting the text resets the caret, so the position is set again afterwards.
			box.Text = value;
			box.SelectionStart = GetPosition(pos);
		}

		// returns the selection position of box
		private int GetPosition(SelectionPosition pos)
		{
			switch(pos){
				case SelectionPosition.MID:		switch(sequence.Length){
													case 0: return 0;
													case 1: return value.Length;
													// The first hotkey's text length, which is where the
													// separator begins.
													default: return sequence[0].ToString().Length;
												}
				case SelectionPosition.BACK:	return value.Length;
				case SelectionPosition.NONE:
				case SelectionPosition.FRONT:
				default:						return 0;
			}
		}

		private enum SelectionPosition{NONE, FRONT, MID, BACK};

		#endregion // Hotkey control

		#region events forwarding

		// type1
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public override System.Drawing.Image BackgroundImage
		{
			get
			{
				return box.BackgroundImage;
			}
			set
			{
				box.BackgroundImage = value;
				OnBackgroundImageChanged(EventArgs.Empty);
			}
		}

		public override System.Drawing.Color BackColor
		{
			get
			{
				return box.BackColor;
			}
			set
			{
				box.BackColor = value;
				OnBackColorChanged(EventArgs.Empty);
			}
		}

		// type 2
		[Category("Appearance")]
		[Description("Indicates whether or not the hotkey control should have a border.")]
		[DefaultValue(System.Windows.Forms.BorderStyle.Fixed3D)]
		public BorderStyle BorderStyle
		{
			get
			{
				return box.BorderStyle;
			}
			set
			{
				box.BorderStyle = value;
				OnBorderStyleChanged(EventArgs.Empty);
			}
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		protected virtual void OnBorderStyleChanged(EventArgs e)
		{
			if(BorderStyleChanged != null)
				BorderStyleChanged(this, e);
		}
		
		[Description("Event fired when the value of BorderStyle property is changed on Control.")]
		[Category("Property Changed")]
		public event System.EventHandler BorderStyleChanged;

		// type1
		public override System.Windows.Forms.Cursor Cursor
		{
			get
			{
				return box.Cursor;
			}
			set
			{
				box.Cursor = value;
				OnCursorChanged(EventArgs.Empty);
			}
		}

		// type3
		public override System.Drawing.Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				box.Font = value;
			}
		}

		// type1
		public override System.Drawing.Color ForeColor
		{
			get
			{
				return box.ForeColor;
			}
			set
			{
				box.ForeColor = value;
				OnForeColorChanged(EventArgs.Empty);
			}
		}

		// type 5
		[Category("Appearance")]
		[Description("Indicates how the text should be aligned in the hotkey control.")]
		[DefaultValue(System.Windows.Forms.HorizontalAlignment.Left)]
		public System.Windows.Forms.HorizontalAlignment TextAlign
		{
			get
			{
				return box.TextAlign;
			}
			set
			{
				box.TextAlign = value;
				OnTextAlignChanged(EventArgs.Empty);
			}
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		protected virtual void OnTextAlignChanged(EventArgs e)
		{
			if(TextAlignChanged != null){
				TextAlignChanged(this, e);
			}
		}
		
		[Description("Event fired when the value of TextAlign property is changed on Control.")]
		[Category("Property Changed")]
		public event System.EventHandler TextAlignChanged;

		// type 2
		[Category("Behavior")]
		[Description("Indicates that the selection should be hidden when the hotkey control loses focus.")]
		[DefaultValue(false)]
		public bool HideSelection
		{
			get
			{
				return box.HideSelection;
			}
			set
			{
				box.HideSelection = value;
				OnHideSelectionChanged(EventArgs.Empty);
			}
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		protected virtual void OnHideSelectionChanged(EventArgs e)
		{
			if(HideSelectionChanged != null){
				HideSelectionChanged(this, e);
			}
		}

		[Description("Event fired when the value of HideSelection property is changed on Control.")]
		[Category("Property Changed")]
		public event System.EventHandler HideSelectionChanged;

		// type 2
		[Category("Behavior")]
		[Description("Controls whether the hotkey in the hotkey control can be changed.")]
		[DefaultValue(false)]
		public bool ReadOnly
		{
			get
			{
				return box.ReadOnly;
			}
			set
			{
				box.ReadOnly = value;
				OnReadOnlyChanged(EventArgs.Empty);
			}
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		protected virtual void OnReadOnlyChanged(EventArgs e)
		{
			if(ReadOnlyChanged != null){
				ReadOnlyChanged(this, e);
			}
		}
		
		[Category("Property Changed")]
		[Description("Event fired when the value of ReadOnlyChanged property is changed on Control.")]
		public event System.EventHandler ReadOnlyChanged;

		// type 1
		public const string ctrl = "Ctrl";
		public const string shift = "Shift";
		public const string alt = "Alt";
		public const string modifier_separator = "+";
		public const string sequence_separator = ", ";
		public const string NOT_ASSIGNED = "None";

		[Category("Behavior")]
		[Description("Controls whether the hotkey control will accept a sequence of hotkeys.")]
		[DefaultValue(true)]
		public virtual bool AllowSequence
		{
			get
			{
				return allow_sequence;
			}
			set
			{
				allow_sequence = value;
				OnAllowSequenceChanged(EventArgs.Empty);
			}
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		protected virtual void OnAllowSequenceChanged(EventArgs e)
		{
			if(AllowSequenceChanged != null)
				AllowSequenceChanged(this, e);
		}
		
		[Description("Event fired when the value of AllowSequenceChanged property is changed on Control.")]
		[Category("Property Changed")]
		public event System.EventHandler AllowSequenceChanged;

		[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		protected virtual void OnHotkeyChanged()
		{
			if(HotkeyChanged != null)
				HotkeyChanged();
		}
		
		[Category("misc")]
		[Description("Event fired when a hotkey is changed.")]
		public event Utils.NullaryFunction HotkeyChanged;

		#endregion // events forwarding
		
		// Get or set hotkeys to the control,
		// like "Ctrl+K, Ctrl+T" or "Ctrl+K"
		public string value
		{
			get{
				switch(sequence.Length)
				{
					case 0:		return NOT_ASSIGNED;
					case 1:		return sequence[0].ToString();
					default:	return sequence[0].ToString()
										+ sequence_separator
										+ sequence[1];
				}
			}
			set{
				Parse(value);
				// The box shows the text rebuilt from the parsed sequence, so text that was only
				// partly understood shows as the hotkeys that were kept.
				box.Text = this.value;
				OnHotkeyChanged();
			}
		}

		private void Parse(string hotkey)
		{
			ArrayList list = new ArrayList();

			try{
				// "none" in any letter case means no hotkey at all.
				if(CaseInsensitiveComparer.Default.Compare(hotkey, NOT_ASSIGNED) != 0){

					list.Add(ParseHotkey(ref hotkey));

					// A second hotkey is read only after an exact ", " separator. A bad second
					// part is dropped on its own, so "Ctrl+K, junk" still yields the single hotkey
					// Ctrl+K.
					if(hotkey.StartsWith(sequence_separator)){
						try{
							hotkey = hotkey.Substring(sequence_separator.Length);
							list.Add(ParseHotkey(ref hotkey));
						}
						catch{} // ignore
					}
				}
			}
			catch{} // ignore

			// Any text that fails on the first hotkey, including a null or empty string, leaves
			// the sequence empty, which value then shows as "None".
			sequence = list.ToArray(typeof(Hotkey)) as Hotkey[];
		}

		private Hotkey ParseHotkey(ref string hotkey)
		{
			Hotkey hk = new Hotkey();

			// Get control, shift and alt keys
			while(true){
				// The prefixes are matched case-sensitively and in any order and count, e.g.
				// "Shift+Ctrl+A" parses the same as "Ctrl+Shift+A". The substring length comes
				// from the constants plus the separator, so these literals must stay equal to
				// them.
				if(hotkey.StartsWith("Ctrl+")){
					hk.ctrl = true;
					hotkey = hotkey.Substring(ctrl.Length + modifier_separator.Length);
				}
				else if(hotkey.StartsWith("Shift+")){
					hk.shift = true;
					hotkey = hotkey.Substring(shift.Length + modifier_separator.Length);
				}
				else if(hotkey.StartsWith("Alt+")){
					hk.alt = true;
					hotkey = hotkey.Substring(alt.Length + modifier_separator.Length);
				}
				else
					break;
			}

			// Guess char
			int len = 0;

			// Several mapped strings can be prefixes of the rest, e.g. "F1" and "F12", or "Num 1"
			// and "Num +" against "1" and "+". Taking the longest match keeps "F12" from being
			// read as "F1" followed by "2".
			foreach(DictionaryEntry entry in keymappings){
				string key_char = (string)entry.Value;
				if(!hotkey.StartsWith(key_char))
					continue;

				len = Math.Max(len, key_char.Length);
			}

			// No mapped string matched, so the text is not a known key. Parse catches this and
			// keeps whatever hotkeys were already read.
			if(len > 0){
				hk.@char = hotkey.Substring(0, len);
				hotkey = hotkey.Substring(len);
			}
			else
				throw new Exception("Invalid key.");

			return hk;
		}

		// Hotkey data
		protected struct Hotkey
		{
			public Hotkey(string @char, bool ctrl, bool shift, bool alt){
				this.@char = @char;
				this.ctrl = ctrl;
				this.shift = shift;
				this.alt = alt;
			}

			public string @char;
			public bool ctrl;
			public bool shift;
			public bool alt;

			public override string ToString()
			{
				return (ctrl? Hotkey2.ctrl + modifier_separator: "")
					+ (shift? Hotkey2.shift + modifier_separator: "")
					+ (alt? Hotkey2.alt + modifier_separator: "")
					+ @char;
			}
		}

        public readonly static Hashtable keymappings_template;


		// Hotkey control
		public readonly Hashtable keymappings   = (Hashtable)keymappings_template.Clone();
		private TextBox box;
		private ContextMenu context_menu;
		private bool allow_sequence;
		private System.ComponentModel.Container components = null;
		private Hotkey[] sequence;
	}
}
