/*
 * Lists functions of a class and, on Override or a double-click, adds an overriding method for
 * each selected one through the DTE code model. classes maps the name shown in combo to a Class
 * entry, and choosing a name rebuilds the list from that entry, keeping rows index-aligned with
 * its items. For each selected row the new method is placed at the chosen position and given the
 * same parameters. It is then marked override or virtual and filled with a call to the base
 * version, each inside its own undo step. Done rows are struck out and can no longer be selected,
 * and the size and strip-namespaces choice are saved on Dispose.
 */
namespace SmartHelp3.OverrideExtension
{
	internal class OverrideDialog : eldanix.FormNearCursor
	{
		internal ListView2 list;
		private System.Windows.Forms.Button _override;
		internal System.Windows.Forms.CheckBox strip_namespaces;
		private System.Windows.Forms.ColumnHeader column1;
		internal System.Windows.Forms.ComboBox combo;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox override_position;
		private System.Windows.Forms.Label label2;
		private Override parent;
		[	eldanix.SaveInRegistry()]
		private System.Drawing.Size size;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Each value is a Class whose items are Tuple3 entries: first is the list row, second the
		/// CodeFunction to override, third the type named in the C++ base call.
		/// </summary>
		internal readonly System.Collections.Hashtable classes = new System.Collections.Hashtable();
		internal System.Drawing.Font strikeout_font = null;
		internal class Class
		{
			public System.Collections.ArrayList items;
			public EnvDTE.CodeClass _class;
			public Class(System.Collections.ArrayList items, EnvDTE.CodeClass _class)
			{
				this.items = items;
				this._class = _class;
			}
		}
		public OverrideDialog(Override parent)
		{
			this.parent = parent;
			eldanix.RegistryStore.Restore(this);
			InitializeComponent();
			// Run once here so the Override button starts disabled while nothing is selected.
			list_SelectedIndexChanged(null, null);
			// The cast needs the three position entries to stay in the same order as
			// Override.OverridePosition.
			override_position.SelectedIndex = (int)Override.override_position;
			strip_namespaces.Checked = parent.strip_namespaces;
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				size = Size;
				eldanix.RegistryStore.Store(this);
				parent.strip_namespaces = strip_namespaces.Checked;
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		public System.Windows.Forms.ListView.ListViewItemCollection items
		{
			get
			{
				return list.Items;
			}
		}
		public int column_width
		{
			set
			{
				column1.Width = value;
			}
		}
		/// <summary>
		/// Rows are added in items order, which _override_Click relies on when it indexes c.items
		/// with a list index. A name missing from classes leaves the list empty.
		/// </summary>
		internal void combo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			object o;
			eldanix.myHashtable.Get(classes, this.combo.Text, out o);
			list.BeginUpdate();
			list.Items.Clear();
			if (o != null)
			{
				foreach (eldanix.Tuple3 p in (o as Class).items)
				{
					list.Items.Add(p.first as System.Windows.Forms.ListViewItem);
				}
			}
			list.EndUpdate();
		}
		/// <summary>
		/// Wired to every control as well as the form, so Escape closes the dialog whichever
		/// control has focus.
		/// </summary>
		private void OverrideDialog_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyValue == (int)System.Windows.Forms.Keys.Escape)
			{
				// Escape
				Close();
			}
		}
		/// <summary>
		/// Only rows that start with three spaces and do not end with three spaces stay selected.
		/// _override_Click appends three spaces to rows it has handled, so those rows are
		/// deselected here.
		/// </summary>
		private void list_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Ignore controls
			System.Collections.ArrayList selection = new System.Collections.ArrayList();
			foreach (System.Windows.Forms.ListViewItem lvi in list.SelectedItems)
			{
				if (!lvi.Text.StartsWith("   "))
				{
					selection.Add(lvi);
				}
				if (lvi.Text.EndsWith("   "))
				{
					selection.Add(lvi);
				}
			}
			if (selection.Count > 0)
			{
				list.BeginUpdate();
				foreach (System.Windows.Forms.ListViewItem lvi in selection)
				{
					lvi.Selected = false;
				}
				list.EndUpdate();
			}
			_override.Enabled = list.SelectedItems.Count > 0;
		}
		private void list_DoubleClick(object sender, System.EventArgs e)
		{
			_override_Click(sender, e);
		}
		private void _override_Click(object sender, System.EventArgs e)
		{
			object o;
			if (eldanix.myHashtable.Get(classes, combo.Text, out o))
			{
				try
				{
					list.BeginUpdate();
					Class c = (o as Class);
					foreach (int idx in list.SelectedIndices)
					{
						Undo undo = new Undo();
						try
						{
							// The row is marked before the CodeFunction check, so even an entry
							// skipped below is struck out and can't be selected again.
							list.Items[idx].Font = strikeout_font;
							list.Items[idx].Text += "   ";
							list.Items[idx].Selected = false;
							eldanix.Tuple3 link = (c.items[idx] as eldanix.Tuple3);
							EnvDTE.CodeFunction f = (link.second as EnvDTE.CodeFunction);
							if (f == null)
							{
								continue;
							}
							undo.Begin("Override function " + f.Name);

							// Calculate "Location" argument
							int member = -1;
							Override.OverridePosition cp = (Override.OverridePosition)this.override_position.SelectedIndex;
							switch (cp)
							{
								case Override.OverridePosition.CLASS_BEGINNING:
									member = 0;
									break;
								case Override.OverridePosition.CLASS_ENDING:
									member = -1;
									break;
								case Override.OverridePosition.AFTER_LAST_METHOD:
								{
									// Members is 1-based, and the scan down from the last member
									// stops at the last function or property. AddFunction inserts
									// after the element at that position. For field, method,
									// field, index 3 is a field and 2 is the method, so the new
									// function goes after the method; with neither kind present
									// the loop ends at 0, the class beginning.
									member = c._class.Members.Count;
									for (; member >= 1; member--)
									{
										EnvDTE.CodeElement ce = c._class.Members.Item(member);
										if ((ce is EnvDTE.CodeFunction) || (ce is EnvDTE.CodeProperty))
										{
											break;
										}
									}
								}
								break;
							}
							EnvDTE.CodeFunction func = c._class.AddFunction(f.Name, f.FunctionKind, f.Type, member, f.Access, null);
							if (func == null)
							{
								continue;
							}
							foreach (EnvDTE.CodeParameter p in f.Parameters)
							{
								func.AddParameter(p.Name, p.Type, -1);
							}
							EnvDTE.EditPoint ep = func.StartPoint.CreateEditPoint();

							// virtual/override
							bool cs = (func.Language == "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}");
							// The body is padded one tab size right of the declaration's start: a
							// declaration at column 5 with tab size 4 puts the call at column 9.
							int indent = ep.DisplayColumn + ((short)Globals.app.get_Properties("TextEditor", "PlainText").Item("TabSize").Value);
							ep.WordRight();
							ep.Insert(cs == true ? "override " : "virtual ");

							// <LF><indent>
							ep.EndOfLine();
							ep.Insert("\n");
							ep.PadToColumn(indent);

							if (f.Type.TypeKind != EnvDTE.vsCMTypeRef.vsCMTypeRefVoid)
							{
								ep.Insert("return ");
							}

							// Calls the base version without virtual dispatch, for example
							// "base.Foo(a, b);" in C# and "Base::Foo(a, b);" in C++.
							ep.Insert((cs == true ? "base." : (link.third as EnvDTE.CodeType).FullName + "::") + f.Name + "(");
							for (int j = 1; j <= f.Parameters.Count; j++)
							{
								if (j > 1)
								{
									ep.Insert(", ");
								}
								ep.Insert(f.Parameters.Item(j).Name);
							}
							ep.Insert(");");

							// Remove unnecessary signature
							if (f.Type.TypeKind != EnvDTE.vsCMTypeRef.vsCMTypeRefVoid)
							{
								ep.LineDown();
								ep.StartOfLine();
								// LineLength + 1 also takes the line break, so the following line
								// is removed entirely.
								ep.Delete(ep.LineLength + 1);
							}

							// Back to the beginning of the method
							ep.LineUp();

							// Strip namespace prefixes
							if (strip_namespaces.Checked)
							{
								ep.StartOfLine();
								EnvDTE.TextSelection ts = ep.Parent.Selection;
								ts.MoveToAbsoluteOffset(ep.AbsoluteCharOffset, false);
								ts.LineDown(true);
								ts.EndOfLine(true);
								EnvDTE.TextRanges tr = null;
								// Removes the namespace qualifiers over the two lines from the
								// start of the method, but not the "base." of the call.
								ts.ReplacePattern(@"<~(base[.]):i[.]", "", (int)EnvDTE.vsFindOptions.vsFindOptionsRegularExpression, ref tr);
							}
						}
						finally
						{
							undo.End();
						}
					}
				}
				catch (System.Exception ex)
				{
					// Overrides already added stay, the failed one's partial edit is its own undo
					// step, and the user is told why the rest were not added.
					System.Windows.Forms.MessageBox.Show(this, ex.Message, Text);
				}
				finally
				{
					list.EndUpdate();
					// Re-runs the selection filter so the Override button matches the rows just
					// deselected and marked.
					list_SelectedIndexChanged(null, null);
				}
			}
		}
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OverrideDialog));
			this.combo = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.column1 = new System.Windows.Forms.ColumnHeader();
			this.strip_namespaces = new System.Windows.Forms.CheckBox();
			this._override = new System.Windows.Forms.Button();
			this.list = new SmartHelp3.OverrideExtension.ListView2();
			this.override_position = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// combo
			// 
			this.combo.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combo.DropDownWidth = 264;
			this.combo.Location = new System.Drawing.Point(47, 4);
			this.combo.Name = "combo";
			this.combo.Size = new System.Drawing.Size(213, 21);
			this.combo.TabIndex = 1;
			this.combo.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OverrideDialog_KeyDown);
			this.combo.SelectedIndexChanged += new System.EventHandler(this.combo_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(43, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "class ";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label2
			// 
			this.label2.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.label2.Location = new System.Drawing.Point(4, 111);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(91, 23);
			this.label2.TabIndex = 3;
			this.label2.Text = "Place method";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// column1
			// 
			this.column1.Text = "functions";
			this.column1.Width = 252;
			// 
			// strip_namespaces
			// 
			this.strip_namespaces.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.strip_namespaces.CausesValidation = false;
			this.strip_namespaces.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.strip_namespaces.Location = new System.Drawing.Point(15, 141);
			this.strip_namespaces.Name = "strip_namespaces";
			this.strip_namespaces.Size = new System.Drawing.Size(131, 23);
			this.strip_namespaces.TabIndex = 5;
			this.strip_namespaces.Text = "&Strip namespaces";
			this.strip_namespaces.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OverrideDialog_KeyDown);
			// 
			// _override
			// 
			this._override.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._override.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._override.Location = new System.Drawing.Point(176, 139);
			this._override.Name = "_override";
			this._override.Size = new System.Drawing.Size(74, 23);
			this._override.TabIndex = 6;
			this._override.Text = "&Override";
			this._override.Click += new System.EventHandler(this._override_Click);
			this._override.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OverrideDialog_KeyDown);
			// 
			// list
			// 
			this.list.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right);
			this.list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					this.column1});
			this.list.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.list.FullRowSelect = true;
			this.list.GridLines = true;
			this.list.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.list.HideSelection = false;
			this.list.Location = new System.Drawing.Point(4, 30);
			this.list.Name = "list";
			this.list.Size = new System.Drawing.Size(256, 73);
			this.list.TabIndex = 2;
			this.list.View = System.Windows.Forms.View.Details;
			this.list.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OverrideDialog_KeyDown);
			this.list.DoubleClick += new System.EventHandler(this.list_DoubleClick);
			this.list.SelectedIndexChanged += new System.EventHandler(this.list_SelectedIndexChanged);
			// 
			// override_position
			// 
			this.override_position.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right);
			this.override_position.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.override_position.DropDownWidth = 160;
			this.override_position.Items.AddRange(new object[] {
																   "at the class beginning.",
																   "at the class ending.",
																   "after last class function."});
			this.override_position.Location = new System.Drawing.Point(96, 111);
			this.override_position.Name = "override_position";
			this.override_position.Size = new System.Drawing.Size(165, 21);
			this.override_position.TabIndex = 4;
			// 
			// OverrideDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(264, 170);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.override_position,
																		   this.label1,
																		   this.combo,
																		   this.strip_namespaces,
																		   this._override,
																		   this.list,
																		   this.label2});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(272, 200);
			this.Name = "OverrideDialog";
			this.ShowInTaskbar = false;
			this.Text = "Override";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OverrideDialog_KeyDown);
			this.Load += new System.EventHandler(this.OverrideDialog_Load);
			this.ResumeLayout(false);

		}

		#endregion

		private void OverrideDialog_Load(object sender, System.EventArgs e)
		{
			if (size != System.Drawing.Size.Empty)
			{
				Size = size;
			}
		}
	}
}
