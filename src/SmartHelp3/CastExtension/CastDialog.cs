/*
 * Lets the user choose a C++ cast kind and a target type for a read-only expression, and on OK
 * turns that choice into prefix and suffix strings that wrap the expression. The constructor fills
 * the user-cast list, checks the radio button for the remembered cast kind, and sets which
 * controls are enabled. Each radio handler keeps cast_value and those enabled states in step. The
 * braces option is enabled only for the classic cast, and the combo only for a user cast. The
 * [SaveInRegistry] fields are written out in Dispose and reread by the next dialog's constructor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using eldanix;					// cursor stuff

namespace SmartHelp3.CastExtension
{
	internal sealed class CastDialog : eldanix.FormNearCursor
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.RadioButton cast_classic;
		private System.Windows.Forms.RadioButton cast_const;
		private System.Windows.Forms.TextBox expression;
		private System.Windows.Forms.ComboBox cast_user_combo;
		private System.Windows.Forms.RadioButton cast_static;
		private System.Windows.Forms.RadioButton cast_reinterpret;
		private System.Windows.Forms.RadioButton cast_user;
		private System.Windows.Forms.RadioButton cast_dynamic;
		private System.Windows.Forms.TextBox type;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.CheckBox surround_with_braces;
		private System.Windows.Forms.ToolTip tooltip;
		private System.ComponentModel.IContainer components;

		public CastDialog(string expr, string[] user_casts)
		{
			// Controls and their handlers must exist first: the switch below checks radio buttons,
			// and checking one runs its CheckedChanged handler.
			InitializeComponent();
			eldanix.RegistryStore.Restore(this);
			foreach(string s in user_casts)
				cast_user_combo.Items.Add(s);
			expression.Text = expr;
			// This runs after Restore(this), so a cast kind it loaded into cast_value picks the
			// checked button.
			switch(cast_value)
			{
			case CAST.CLASSIC:
				cast_classic.Checked = true;
				surround_with_braces.Enabled = true;
				cast_user_combo.Enabled = false;
				break;
			case CAST.CONST:
				cast_const.Checked = true;
				surround_with_braces.Enabled = false;
				cast_user_combo.Enabled = false;
				break;
			case CAST.DYNAMIC:
				cast_dynamic.Checked = true;
				surround_with_braces.Enabled = false;
				cast_user_combo.Enabled = false;
				break;
			case CAST.REINTERPRET:
				cast_reinterpret.Checked = true;
				surround_with_braces.Enabled = false;
				cast_user_combo.Enabled = false;
				break;
			case CAST.STATIC:
				cast_static.Checked = true;
				surround_with_braces.Enabled = false;
				cast_user_combo.Enabled = false;
				break;
			// With no user casts, checking cast_classic runs its handler, which resets cast_value
			// to CLASSIC, so OK never builds a user cast from an empty list.
			case CAST.USER:
				if(cast_user_combo.Items.Count > 0)
				{
					cast_user.Checked = true;
					cast_user_combo.Enabled = true;
				}
				else
				{
					cast_classic.Checked = true;
					cast_user.Enabled = false;
					cast_user_combo.Enabled = false;
				}
				surround_with_braces.Enabled = false;
				break;
			}
			if(cast_user_combo.Items.Count > 0)
				cast_user_combo.SelectedIndex = Utils.Saturate(0, user_cast, cast_user_combo.Items.Count-1);
			else
				cast_user.Enabled = false;
			type.Text = type_string;
			// Anything other than letters, digits, '_' and '.' turns on the braces. For example,
			// "p->x" gets them because of '-' and '>', while "obj.field_1" does not.
			foreach(char c in expr)
				if(!char.IsLetterOrDigit(c) && c != '_' && c != '.')
				{
					surround_with_braces.Checked = true;
					break;
				}
		}
		/// <summary>
		/// These four fields are the dialog state kept between uses; prefix and suffix are the
		/// results the caller reads after OK.
		/// </summary>
		[SaveInRegistry]
		CAST cast_value = CAST.CLASSIC;
		[SaveInRegistry]
		int user_cast = 0;
		[SaveInRegistry]
		Size size;
		[SaveInRegistry]
		public string type_string = "";
		public string prefix = "";
		public string suffix = "";

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// The current window size is copied into the saved field before Store, so the next
				// dialog opens at this size.
				this.size = this.Size;
				eldanix.RegistryStore.Store(this);
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void CastDialog_Load(object sender, EventArgs e)
		{
			type.SelectAll();
			type.Focus();
			// Size.Empty means no size was saved, so the designer size is kept.
			if(size != Size.Empty)
				this.Size = size;
		}

		#region Interface handlers
		private void type_TextChanged(object sender, EventArgs e)
		{
			type_string = type.Text;
		}

		private void cast_classic_CheckedChanged(object sender, EventArgs e)
		{
			cast_value = CAST.CLASSIC;
			surround_with_braces.Enabled = true;
			cast_user_combo.Enabled = false;
		}

		private void cast_const_CheckedChanged(object sender, EventArgs e)
		{
			cast_value = CAST.CONST;
			surround_with_braces.Enabled = false;
			cast_user_combo.Enabled = false;
		}

		private void cast_dynamic_CheckedChanged(object sender, EventArgs e)
		{
			cast_value = CAST.DYNAMIC;
			surround_with_braces.Enabled = false;
			cast_user_combo.Enabled = false;
		}

		private void cast_reinterpret_CheckedChanged(object sender, EventArgs e)
		{
			cast_value = CAST.REINTERPRET;
			surround_with_braces.Enabled = false;
			cast_user_combo.Enabled = false;
		}

		private void cast_static_CheckedChanged(object sender, EventArgs e)
		{
			cast_value = CAST.STATIC;
			surround_with_braces.Enabled = false;
			cast_user_combo.Enabled = false;
		}

		private void cast_user_CheckedChanged(object sender, EventArgs e)
		{
			cast_value = CAST.USER;
			surround_with_braces.Enabled = false;
			cast_user_combo.Enabled = true;
		}

		private void cast_user_combo_SelectedIndexChanged(object sender, EventArgs e)
		{
			user_cast = cast_user_combo.SelectedIndex;
		}

		private void OK_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			// For example, with type " int* " and braces checked, this gives prefix "(int*)(" and
			// suffix ")". A user cast named my_cast gives "my_cast<int*>(".
			type_string = type_string.Trim();
			switch(cast_value)
			{
			case CAST.CLASSIC:
				if(surround_with_braces.Checked)
				{
					prefix = "(" + type_string + ")(";
					suffix = ")";
				}
				else
				{
					prefix = "(" + type_string + ")";
					suffix = "";
				}
				break;
			case CAST.CONST:
				prefix = "const_cast<" + type_string + ">(";
				suffix = ")";
				break;
			case CAST.DYNAMIC:
				prefix = "dynamic_cast<" + type_string + ">(";
				suffix = ")";
				break;
			case CAST.REINTERPRET:
				prefix = "reinterpret_cast<" + type_string + ">(";
				suffix = ")";
				break;
			case CAST.STATIC:
				prefix = "static_cast<" + type_string + ">(";
				suffix = ")";
				break;
			case CAST.USER:
				prefix = cast_user_combo.Items[user_cast] + "<" + type_string + ">(";
				suffix = ")";
				break;
			}
			this.Close();
		}

		private void Cancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CastDialog));
			this.cast_user = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.expression = new System.Windows.Forms.TextBox();
			this.Cancel = new System.Windows.Forms.Button();
			this.OK = new System.Windows.Forms.Button();
			this.cast_user_combo = new System.Windows.Forms.ComboBox();
			this.type = new System.Windows.Forms.TextBox();
			this.cast_dynamic = new System.Windows.Forms.RadioButton();
			this.cast_static = new System.Windows.Forms.RadioButton();
			this.cast_reinterpret = new System.Windows.Forms.RadioButton();
			this.cast_classic = new System.Windows.Forms.RadioButton();
			this.cast_const = new System.Windows.Forms.RadioButton();
			this.surround_with_braces = new System.Windows.Forms.CheckBox();
			this.tooltip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// cast_user
			// 
			this.cast_user.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cast_user.Location = new System.Drawing.Point(34, 236);
			this.cast_user.Name = "cast_user";
			this.cast_user.Size = new System.Drawing.Size(98, 25);
			this.cast_user.TabIndex = 9;
			this.cast_user.Text = "&user cast:";
			this.cast_user.CheckedChanged += new System.EventHandler(this.cast_user_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 26);
			this.label1.TabIndex = 0;
			this.label1.Text = "Cast expression";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 44);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(112, 27);
			this.label2.TabIndex = 2;
			this.label2.Text = "to the type";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// expression
			// 
			this.expression.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.expression.Location = new System.Drawing.Point(129, 9);
			this.expression.Name = "expression";
			this.expression.ReadOnly = true;
			this.expression.Size = new System.Drawing.Size(181, 20);
			this.expression.TabIndex = 1;
			this.expression.TabStop = false;
			this.expression.Text = "";
			// 
			// Cancel
			// 
			this.Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.Cancel.Location = new System.Drawing.Point(225, 268);
			this.Cancel.Name = "Cancel";
			this.Cancel.Size = new System.Drawing.Size(76, 25);
			this.Cancel.TabIndex = 13;
			this.Cancel.Text = "Cancel";
			this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// OK
			// 
			this.OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.OK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.OK.Location = new System.Drawing.Point(139, 268);
			this.OK.Name = "OK";
			this.OK.Size = new System.Drawing.Size(77, 25);
			this.OK.TabIndex = 12;
			this.OK.Text = "OK";
			this.OK.Click += new System.EventHandler(this.OK_Click);
			// 
			// cast_user_combo
			// 
			this.cast_user_combo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cast_user_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cast_user_combo.DropDownWidth = 136;
			this.cast_user_combo.Location = new System.Drawing.Point(137, 240);
			this.cast_user_combo.Name = "cast_user_combo";
			this.cast_user_combo.Size = new System.Drawing.Size(173, 21);
			this.cast_user_combo.TabIndex = 11;
			this.cast_user_combo.SelectedIndexChanged += new System.EventHandler(this.cast_user_combo_SelectedIndexChanged);
			// 
			// type
			// 
			this.type.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.type.Location = new System.Drawing.Point(129, 44);
			this.type.Name = "type";
			this.type.Size = new System.Drawing.Size(181, 20);
			this.type.TabIndex = 3;
			this.type.Text = "";
			this.type.TextChanged += new System.EventHandler(this.type_TextChanged);
			// 
			// cast_dynamic
			// 
			this.cast_dynamic.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cast_dynamic.Location = new System.Drawing.Point(34, 140);
			this.cast_dynamic.Name = "cast_dynamic";
			this.cast_dynamic.Size = new System.Drawing.Size(145, 28);
			this.cast_dynamic.TabIndex = 6;
			this.cast_dynamic.Text = "&dynamic_cast";
			this.cast_dynamic.CheckedChanged += new System.EventHandler(this.cast_dynamic_CheckedChanged);
			// 
			// cast_static
			// 
			this.cast_static.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cast_static.Location = new System.Drawing.Point(33, 204);
			this.cast_static.Name = "cast_static";
			this.cast_static.Size = new System.Drawing.Size(145, 27);
			this.cast_static.TabIndex = 8;
			this.cast_static.Text = "&static_cast";
			this.cast_static.CheckedChanged += new System.EventHandler(this.cast_static_CheckedChanged);
			// 
			// cast_reinterpret
			// 
			this.cast_reinterpret.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cast_reinterpret.Location = new System.Drawing.Point(34, 172);
			this.cast_reinterpret.Name = "cast_reinterpret";
			this.cast_reinterpret.Size = new System.Drawing.Size(145, 26);
			this.cast_reinterpret.TabIndex = 7;
			this.cast_reinterpret.Text = "&reinterpret_cast";
			this.cast_reinterpret.CheckedChanged += new System.EventHandler(this.cast_reinterpret_CheckedChanged);
			// 
			// cast_classic
			// 
			this.cast_classic.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cast_classic.Location = new System.Drawing.Point(34, 80);
			this.cast_classic.Name = "cast_classic";
			this.cast_classic.Size = new System.Drawing.Size(116, 26);
			this.cast_classic.TabIndex = 4;
			this.cast_classic.Text = "&classic cast";
			this.cast_classic.CheckedChanged += new System.EventHandler(this.cast_classic_CheckedChanged);
			// 
			// cast_const
			// 
			this.cast_const.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cast_const.Location = new System.Drawing.Point(34, 110);
			this.cast_const.Name = "cast_const";
			this.cast_const.Size = new System.Drawing.Size(145, 25);
			this.cast_const.TabIndex = 5;
			this.cast_const.Text = "co&nst_cast";
			this.cast_const.CheckedChanged += new System.EventHandler(this.cast_const_CheckedChanged);
			// 
			// surround_with_braces
			// 
			this.surround_with_braces.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.surround_with_braces.Location = new System.Drawing.Point(154, 80);
			this.surround_with_braces.Name = "surround_with_braces";
			this.surround_with_braces.Size = new System.Drawing.Size(141, 28);
			this.surround_with_braces.TabIndex = 10;
			this.surround_with_braces.Text = "Surround with &braces";
			this.tooltip.SetToolTip(this.surround_with_braces, "Select between '(type)exp' and '(type)(exp)' casts.");
			// 
			// CastDialog
			// 
			this.AcceptButton = this.OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Cancel;
			this.ClientSize = new System.Drawing.Size(317, 298);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.surround_with_braces,
																		  this.type,
																		  this.expression,
																		  this.cast_user_combo,
																		  this.cast_classic,
																		  this.OK,
																		  this.label1,
																		  this.label2,
																		  this.Cancel,
																		  this.cast_const,
																		  this.cast_dynamic,
																		  this.cast_reinterpret,
																		  this.cast_static,
																		  this.cast_user});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(1024, 328);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(280, 328);
			this.Name = "CastDialog";
			this.ShowInTaskbar = false;
			this.Text = "Cast";
			this.Load += new System.EventHandler(this.CastDialog_Load);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The order of the members sets their numeric values, which may be what the registry
		/// stores for cast_value.
		/// </summary>
		internal enum CAST
		{
			CLASSIC,
			CONST,
			DYNAMIC,
			REINTERPRET,
			STATIC,
			USER
		}
	}
}
