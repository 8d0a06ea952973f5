namespace SmartHelp3.SmallCommandsExtension
{
	/// <summary>
	/// Registers the auto-open header feature with its on/off command and options page; initialised
	/// after SmallCommands.
	/// </summary>
	[
	Guide("...AutoOpenHeader.html"),
	CPP, MCPP,
	InitPriority(InitPriorityAttribute.RELATIVE.AFTER, typeof(SmallCommandsExtension.SmallCommands)),
	Done()
	]
sealed class AutoOpenHeader : SmartHelpExtension
	{
		EnvDTE.DocumentEvents document_events;
		EnvDTE.SolutionEvents solution_events;
		/// <summary>
		/// The SmallCommands instance whose settings the options page edits; null when it was not
		/// found.
		/// </summary>
		internal SmallCommandsExtension.SmallCommands flipper;
	
		#region Constructor
		private AutoOpenHeader()
		{
		}
		#endregion

		#region SmartHelpExtension overrides
		protected internal override SHCommand[] GetCommands()
		{
			return new SHCommand[]
			{
				new SHOnOffCommand("SHAutoOpenHeader", "...AutoOpenHeader.bmp", "AutoOpenHeader", "Enable/disable the AutoOpenHeader feature"),
			};
		}
		protected internal override Options[] GetOptions()
		{
			return new Options[]
			{
				new AutoOpenHeaderPage(this),
			};
		}
		protected override object OnUserNotify(string name, SmartHelpExtension source, object param)
		{
			switch (name)
			{
				case "MsgTroubleshooter_GetProblems":
					// Reports a problem only when the feature is enabled and flipper is missing.
					return enabled && flipper == null ? "Internal error: flipper not found!" : null;
			}
			return null;
		}
		#endregion
	}
}
