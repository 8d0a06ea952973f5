/*
 * Wraps the selected text in a cast chosen from a dialog. The command is offered only when text is
 * selected and the language is supported or always_available is set. Running it flattens line
 * breaks in the selection into spaces for display and shows CastDialog together with the user cast
 * names. It then inserts the dialog's prefix before the selection and its suffix after it as one
 * undo step.
 */
using System;
using System.Windows.Forms;

using eldanix;

namespace SmartHelp3.CastExtension
{
	[NotDisableable]
	[SecondButtonGroup]
	[CS][CPP][Java][MCPP]
	[Done]
	[Guide("...Cast.html")]
	sealed class Cast : SmartHelpExtension
	{
		[MapTarget] volatile bool always_available;
		/// <summary>
		/// Persisted list of extra cast names passed to the dialog; it defaults to four entries.
		/// </summary>
		[SaveInRegistry] internal volatile string[] user_casts;

		Cast()
		{
			user_casts = new string[] {"lexical_cast", "numeric_cast", "polymorphic_cast", "polymorphic_downcast"};
			always_available = false;
		}

		protected internal override Options[] GetOptions()
		{
			return new Options[]
			{
				new CastPage(this)
			};
		}

		protected internal override SHCommand[] GetCommands()
		{
			return new SHCommand[]
			{
				new SHCommand("SHCast", "...Cast.bmp", "Cast", "Cast selected expression to some type")
			};
		}

		protected internal override void OnExecuteCommand(SHCommand command, object param_in, ref object param_out)
		{
			if(command.name == "SHCast")
				ShowCastDialog();
		}

		protected internal override EnvDTE.vsCommandStatus OnQueryCommandStatus(SHCommand command)
		{
			switch(command.name)
			{
				case "SHCast":
					// Any failure, such as having no active document, falls through to
					// unsupported, as does an empty selection.
					if(IsLanguageSupported() || always_available)
						try
						{
							EnvDTE.TextSelection sel = (EnvDTE.TextSelection)Globals.app.ActiveDocument.Selection;
							if(sel.TopPoint.AbsoluteCharOffset != sel.BottomPoint.AbsoluteCharOffset)
								return EnvDTE.vsCommandStatus.vsCommandStatusEnabled | EnvDTE.vsCommandStatus.vsCommandStatusSupported;
						}
						catch {}

					return EnvDTE.vsCommandStatus.vsCommandStatusUnsupported;
			}
			return base.OnQueryCommandStatus(command);
		}

		protected override object OnUserNotify(string name, SmartHelpExtension source, object param)
		{
			switch(name)
			{
				case "KeyBinder$GetKeyBindings": // no translate
					return new ExtensionKeys
					(
						new KeyBindings
						(
							"SHCast",
							Keys.Alt|Keys.C,
							"Cast selected expression to some type."
						)
					);
			}
			return null;
		}

		void ShowCastDialog()
		{
			// Check whether there's a text selected.
			EnvDTE.Document doc;
			if((doc = Globals.app.ActiveDocument) == null)
				return;
			
			EnvDTE.TextDocument textdoc;
			if((textdoc = doc.Object("TextDocument") as EnvDTE.TextDocument) == null)
				return;
			
			EnvDTE.TextSelection sel = textdoc.Selection;
			EnvDTE.EditPoint start = sel.TopPoint.CreateEditPoint();
			EnvDTE.EditPoint end = sel.BottomPoint.CreateEditPoint();
			
			if(start.AbsoluteCharOffset == end.AbsoluteCharOffset)
				return;

			// Get the expression to be casted.
			string expr = start.GetText(end.AbsoluteCharOffset-start.AbsoluteCharOffset).Replace("\n", " ").Replace("\r", " ").Replace("  ", " ");

			// Show the cast dialog.
			using(CastDialog dialog = new CastDialog(expr, user_casts))
			{
				if(dialog.ShowDialog() == DialogResult.OK)
				{
					// try/finally guarantees the undo step is closed even if an insertion throws.
					Undo undo = new Undo().Begin("Cast to '" + dialog.type_string + "'");

					try
					{
						start.Insert(dialog.prefix);
						end.Insert(dialog.suffix);
					}
					finally
					{
						undo.End();
					}
				}
			}
		}
	}
}
