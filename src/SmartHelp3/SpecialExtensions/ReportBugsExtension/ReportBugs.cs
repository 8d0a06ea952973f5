/*
 * Special extension whose only options page is a ReportBugsPage; NotDisableable hides its toggle
 * in the options dialog.
 */
using System.Windows.Forms;

namespace SmartHelp3.SpecialExtensions.ReportBugsExtension
{
	[NoBugReports, NotDisableable, Done]
	sealed internal class ReportBugs : SmartHelpSpecialExtension
	{
		public ReportBugs()
		{
		}

		protected internal override Options[] GetOptions()
		{
			return new Options[]{new ReportBugsPage(this)};
		}
	}
}
