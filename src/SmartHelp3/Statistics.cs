/*
 * Provides the statistics extension and a comparer that orders tree nodes by their text. The
 * extension adds one statistics options page and refreshes it whenever that page is selected.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.InteropServices;

namespace SmartHelp3 {
	[ComVisible (false)]
	class TreeNodeComparer: IComparer {
		public int Compare (object x, object y) {
			return ((TreeNode)x).Text.CompareTo (((TreeNode)y).Text);
		}
	}
}
namespace SmartHelp3.SpecialExtensions.StatisticsExtension {
	[InitPriority (InitPriorityAttribute.RELATIVE.AFTER, typeof (OptionsExtension.Options))]
	[ComVisible (false)]
	[NotDisableable]
	[Done]
	public sealed class Statistics: SmartHelpSpecialExtension {
		/// <summary>
		/// This message is sent to every extension. StatisticsPage collects TreeNode or TreeNode[]
		/// replies.
		/// </summary>
		public const string MSG_GET_STATISTICS = "Statistics_GetStatistics";



		// --------------------



		// --------------------



		protected internal override Options[] GetOptions () {
			return new Options[] {new StatisticsPage (this)};
		}



		// --------------------



		protected override object OnUserNotify (string name, SmartHelpExtension source, object param) {
			switch (name) {
				// Param is treated as this extension's page, so the tree is rebuilt each time it
				// is shown.
				case "OptionsPageSelected": ((StatisticsPage)param).refresh_Click (this, null); break;
			}
			return null;
		}
	}
}
