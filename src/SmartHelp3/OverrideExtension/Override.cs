/*
 * Adds the Smart Help Override command, which lists the overridable methods of every class
 * enclosing the caret in a dialog. GetCommands registers SHOverride. OnQueryCommandStatus enables
 * it only for supported languages, and OnExecuteCommand routes it to ShowOverrideDialog. That
 * method finds the code element at the caret and walks the file code model along the element's
 * full name to collect the enclosing classes. For each class it gathers its base types and
 * interfaces and lists their overridable functions, striking out any the class already declares,
 * then fills and shows an OverrideDialog. OnUserNotify supplies an Alt+O key binding to the key
 * binder.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using Extensibility;
using EnvDTE;
using eldanix;
using stdole;
using Font = System.Drawing.Font;

namespace SmartHelp3.OverrideExtension
{
	/// <summary>
	/// Implements the ... Override command of Smart Help.
	/// </summary>
	[
		Experimental
		,CPP
		,CS
		,Java
		,MCPP
		,SecondButtonGroup
		,Guide("...Override.html")
	]
	sealed class Override : SmartHelpExtension
	{
		/// <summary>
		/// ShowOverrideDialog tries these element kinds in this order at the caret. A kind whose
		/// full-name path contains no class is skipped, and the next kind is tried.
		/// </summary>
		private static readonly vsCMElement[] relevant_elements = new vsCMElement[] {
			vsCMElement.vsCMElementOther,
			vsCMElement.vsCMElementClass,
			vsCMElement.vsCMElementFunction,
			vsCMElement.vsCMElementVariable,
			vsCMElement.vsCMElementProperty,
			vsCMElement.vsCMElementNamespace,
			vsCMElement.vsCMElementParameter,
			vsCMElement.vsCMElementAttribute,
			vsCMElement.vsCMElementInterface,
			vsCMElement.vsCMElementDelegate,
			vsCMElement.vsCMElementEnum,
			vsCMElement.vsCMElementStruct,
			vsCMElement.vsCMElementUnion,
			vsCMElement.vsCMElementLocalDeclStmt,
			vsCMElement.vsCMElementFunctionInvokeStmt,
			vsCMElement.vsCMElementPropertySetStmt,
			vsCMElement.vsCMElementAssignmentStmt,
			vsCMElement.vsCMElementInheritsStmt,
			vsCMElement.vsCMElementImplementsStmt,
			vsCMElement.vsCMElementOptionStmt,
			vsCMElement.vsCMElementEventsDeclaration,
			vsCMElement.vsCMElementDeclareDecl,
			vsCMElement.vsCMElementTypeDef,
			vsCMElement.vsCMElementUsingStmt,
			vsCMElement.vsCMElementImportStmt,
			vsCMElement.vsCMElementEvent};
		/// <summary>Indentation used for member items in the list.</summary>
		internal const string		item_indent = "   ";
		internal enum OverridePosition { CLASS_BEGINNING, CLASS_ENDING, AFTER_LAST_METHOD };
		/// <summary>Position at which overrides are inserted.</summary>
		public const OverridePosition override_position = OverridePosition.AFTER_LAST_METHOD;

		/// <summary>Removes namespaces from member fullnames.</summary>
		[eldanix.SaveInRegistry()]
		public bool strip_namespaces = true;
		internal Override()
		{}
		/// <summary>
		/// Automatically called when connecting to the plugin.
		/// </summary>
		/// <param name="connect_mode">Connect mode.</param>
		protected internal override void OnConnection(ext_ConnectMode connect_mode)
		{
		}
		/// <summary>
		/// Automatically called when disconnecting from the plugin.
		/// </summary>
		/// <param name="remove_mode">Disconnect mode.</param>
		protected internal override void OnDisconnection(ext_DisconnectMode remove_mode)
		{
		}
		/// <summary>
		/// Matches an identifier followed by a dot so qualifiers can be removed, e.g.
		/// "System.Object Foo.Bar(int x)" becomes "Object Bar(int x)".
		/// </summary>
		private static readonly Regex strip_path = new Regex(@"[a-zA-Z_]\w*[.]");
		/// <summary>
		/// Automatically called immediately after connecting to the Environment,
		/// asks for list of commands.
		/// </summary>
		/// <returns>A list of commands SAH should add.</returns>
		protected internal override SHCommand[] GetCommands()
		{
			return new SHCommand[] {
				new SHCommand("SHOverride",
							"...Override.bmp",
							"Override",
							"Override virtual methods")
			};
		}
		/// <summary>
		/// Automatically called when an editor command is invoked.
		/// Executes the command.
		/// </summary>
		/// <param name="command">Command being invoked.</param>
		/// <param name="param_in">Command-specific input parameters passed to command.</param>
		/// <param name="param_out">Command-specific output parameters returned to caller.</param>
		protected internal override void OnExecuteCommand(SHCommand command, object param_in, ref object param_out)
		{
			if ( command.name == "SHOverride" )
				ShowOverrideDialog();
		}
		/// <summary>
		/// Automatically called when querying plugin for a command status.
		/// Return value determines behavior of a command in a code window.
		/// </summary>
		/// <param name="command">SmartHelpExtension command being queried.</param>
		/// <returns>Desired command status.</returns>
		protected internal override vsCommandStatus OnQueryCommandStatus(SHCommand command)
		{
			switch ( command.name ) {
			case "SHOverride":
				// Supported and enabled in supported languages, otherwise unsupported.
				return IsLanguageSupported() ?
					vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled :
					vsCommandStatus.vsCommandStatusUnsupported;
			default:
				return base.OnQueryCommandStatus(command);
			}
		}
		/// <summary>
		/// Called when another extension sends a notification to this one.
		/// </summary>
		/// <param name="name">Notification identifier.</param>
		/// <param name="source">Extension that sent the notification.</param>
		/// <param name="param">Notification parameters.</param>
		/// <returns>Parameters that should be returned to the caller.</returns>
		protected override object OnUserNotify(string name, SmartHelpExtension source, object param)
		{
			switch ( name ) {
			// Answers the key binder with one Alt+O binding; any other notification gets null.
			case "KeyBinder$GetKeyBindings":
				return new ExtensionKeys(new KeyBindings[] {
					new KeyBindings("SHOverride", Keys.Alt | Keys.O, "Override virtual methods.")
				});
			}
			return null;
		}
		private void ShowOverrideDialog()
		{
			// Needs an active document with a file code model; otherwise the command only beeps.
			if ( Globals.app.ActiveDocument != null && Globals.app.ActiveDocument.ProjectItem.FileCodeModel != null ) {
				// Any exception from the code model or the dialog ends the command without a
				// message.
				try {
					EditPoint editpoint = ((TextSelection)Globals.app.ActiveDocument.Selection).AnchorPoint.CreateEditPoint();
					CodeElement parent_element = null;
					foreach ( vsCMElement e in relevant_elements ) {
						// The first kind that yields an element at the caret is used.
						if ( (parent_element = editpoint.get_CodeElement(e)) != null ) {
							OverrideDialog dialog = new OverrideDialog(this);
							using ( dialog ) {
								// Bold marks base type header rows; strikeout marks members the
								// class already declares. Both fonts are disposed when the dialog
								// closes.
								Font default_member_font = new Font(dialog.list.Font.FontFamily,
																dialog.list.Font.Size, dialog.list.Font.Style |
																FontStyle.Bold);
								Font overridden_member_font = new Font(dialog.list.Font.FontFamily,
																dialog.list.Font.Size, dialog.list.Font.Style |
																FontStyle.Strikeout);
								dialog.strikeout_font = overridden_member_font;
								using ( default_member_font )
								using ( overridden_member_font ) {
									CodeElements root_elements = Globals.app.ActiveDocument.ProjectItem.FileCodeModel.CodeElements;
									ArrayList root_namespaces = new ArrayList();
									// Splitting on '.', ':', '-' and '>' covers "A.B", "A::B" and
									// "A->B"; "N::C::M" yields "N", "", "C", "", "M", and the
									// empty pieces are skipped.
									foreach ( string name in parent_element.FullName.Split(new char[] {'.', ':', '-', '>'}) ) {
										if ( name.Length == 0 )
											continue;
										// The previous part was not found or has no members, so
										// the path ends there.
										if ( root_elements == null )
											break;
										CodeElements ces = root_elements;
										// Stays null unless a matching element with children is
										// found, which stops the walk at the next part.
										root_elements = null;
										foreach ( CodeElement el in ces ) {
											if ( el.Name == name ) {
												// Every class on the path is recorded, so nested
												// classes each get their own entry.
												if ( el is CodeClass )
													root_namespaces.Add(el);
												try {
													root_elements = GetCodeElementChildren(el);
												} catch {
													// If reading children throws, the search continues
													// with the next element of the same name.
													continue;
												}
												if ( root_elements != null ) {
													break;
												}
											}
										}
									}
									if ( root_namespaces.Count == 0 )
										continue;
									// Puts the innermost class first, so it becomes combo item 0
									// and the default selection.
									root_namespaces.Reverse();
									ArrayList all_overridable_children = new ArrayList();
									// Used as a set of prototypes, with null values, for the
									// non-shared functions the class itself declares.
									Hashtable explicitly_overridden_names_table = new Hashtable();
									foreach ( CodeClass cc in root_namespaces ) {
										explicitly_overridden_names_table.Clear();
										foreach ( CodeElement el in cc.Members ) {
											CodeFunction cf = el as CodeFunction;
											if ( cf != null && !cf.IsShared ) {
												string prototype = cf.get_Prototype((int)
													vsCMPrototype.vsCMPrototypeParamTypes);
												explicitly_overridden_names_table[prototype] = null;
											}
										}
										all_overridable_children.Clear();
										all_overridable_children.Add(cc);
										for ( int i = 0; i < all_overridable_children.Count; i++ ) {
											CodeElements bases = null;
											CodeElements interfaces = null;
											if ( all_overridable_children[i] is CodeClass ) {
												bases = ((CodeClass)all_overridable_children[i]).Bases;
												interfaces = ((CodeClass)all_overridable_children[i]).ImplementedInterfaces;
											} else if ( all_overridable_children[i] is CodeInterface ) {
												bases = ((CodeInterface)all_overridable_children[i]).Bases;
											} else if ( all_overridable_children[i] is CodeStruct ) {
												bases = ((CodeStruct)all_overridable_children[i]).Bases;
												interfaces = ((CodeStruct)all_overridable_children[i]).ImplementedInterfaces;
											}
											foreach ( CodeType ct in new JoinedCollections(new ICollection[] {
												new ICollectionWrapper(bases), new ICollectionWrapper(interfaces)}) ) {
												bool already_listed = false;
												foreach ( CodeType ct2 in all_overridable_children ) {
													// Types are compared by full name, so a type reached
													// by two paths is listed once.
													if ( ct2.FullName == ct.FullName ) {
														already_listed = true;
														break;
													}
												}
												if ( !already_listed )
													all_overridable_children.Insert(i + 1, ct);
											}
										}
										// Actually putting stuff to display in the form.
										dialog.combo.Items.Add(cc.FullName);
										ArrayList items = new ArrayList();
										foreach ( CodeType ct in all_overridable_children ) {
											// Entry 0 is the class itself; only its base types are
											// listed.
											if ( ct == all_overridable_children[0] )
												continue;
											ListViewItem item = new ListViewItem(ct.FullName);
											item.Font = default_member_font;
											item.ForeColor = Color.Red;
											// A header row is stored with a null function and
											// type.
											items.Add(new Tuple3(item, null, null));
											foreach ( CodeElement el in ct.Members ) {
												CodeFunction cf = el as CodeFunction;
												// Only functions the code model reports as
												// overridable are listed.
												if ( cf != null && cf.CanOverride ) {
													string function_prototype = cf.get_Prototype((int)(
														vsCMPrototype.vsCMPrototypeClassName |
														vsCMPrototype.vsCMPrototypeParamTypes |
														vsCMPrototype.vsCMPrototypeParamNames |
														vsCMPrototype.vsCMPrototypeType)) +
														(cf.MustImplement ? " = 0" : "");
													function_prototype = strip_path.Replace(function_prototype, "");
													// After stripping, "Object Foo.Bar (int x)" reads
													// "Object Bar(int x)".
													function_prototype = function_prototype.Replace(" (", "(");
													item = new ListViewItem(item_indent + function_prototype);
													items.Add(new Tuple3(item, cf, ct));
													function_prototype = cf.get_Prototype((int)
														vsCMPrototype.vsCMPrototypeParamTypes);
													// Built with the same flags as the table keys, so a
													// match means the class already declares this
													// function; its row is struck out and gets
													// item_indent appended.
													if ( explicitly_overridden_names_table.ContainsKey(function_prototype) ) {
														item.Font = overridden_member_font;
														item.Text += item_indent;
													}
												}
											}
										}
										// Stores the rows and the class under the class's full
										// name, the same text added to the combo.
										dialog.classes[cc.FullName] = new OverrideDialog.Class(items, cc);
									}
									dialog.combo.Text = (string)dialog.combo.Items[0];
									dialog.combo.SelectedIndex = 0;
									// Calls the selection handler directly, with null arguments,
									// to fill the list for the first class before the dialog
									// opens.
									dialog.combo_SelectedIndexChanged(null, null);
									dialog.ShowDialog();
								}
							}
							// After the dialog closes, the remaining element kinds are not tried.
							return;
						}
					}
				} catch {}
			} else {
				Win32.MessageBeep(48);
			}
		}
		/// <summary>
		/// Returns the Members of container elements and null for any other kind, which ends the
		/// path walk at that level.
		/// </summary>
		internal static CodeElements GetCodeElementChildren(CodeElement el)
		{
			if ( el is CodeClass ) {
				return ((CodeClass)el).Members;
			} else if ( el is CodeDelegate ) {
				return ((CodeDelegate)el).Members;
			} else if ( el is CodeEnum ) {
				return ((CodeEnum)el).Members;
			} else if ( el is CodeInterface ) {
				return ((CodeInterface)el).Members;
			} else if ( el is CodeNamespace ) {
				return ((CodeNamespace)el).Members;
			} else if ( el is CodeStruct ) {
				return ((CodeStruct)el).Members;
			}
			return null;
		}
	};
}
