/*
 * Builds the version history page from attributes. GetOptions maps each version to its release
 * date from VersionReleaseDateAttribute on WhatsNew itself and collects
 * VersionHistoryEntryAttribute from every extension. It groups the entries by version and adds one
 * list section per version, newest first, each titled with its date.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using eldanix;

namespace SmartHelp3 {
	//\description VersionRelease date.
	//\notes Releases not listed here have the following date.

	[AttributeUsage(AttributeTargets.Class, AllowMultiple=true)]
	sealed class VersionReleaseDateAttribute : Attribute {
		/// <summary>
		/// Both values are plain strings. The version must exactly match the version string of the
		/// history entries for its date to appear.
		/// </summary>
		internal readonly string version, date;
		public VersionReleaseDateAttribute(string version, string date) {
			this.version = version;
			this.date = date;
		}
	}
}

namespace SmartHelp3.SpecialExtensions.WhatsNewExtension {
	//\description WhatsNew
	//\notes Dynamic documentation, usually should be last in the list.

	[NoBugReports]
	[NotDisableable]
	[VersionReleaseDate("3.00", "2002-04-08")]
	[VersionHistoryEntry("3.00", "Initial release (first public beta).")]

	[VersionReleaseDate("3.01", "2002-04-21")]
	[VersionHistoryEntry("3.01", " Second public beta.")]
	[VersionHistoryEntry("3.01", "Various bugfixes.")]
	[VersionHistoryEntry("3.01", "an ability to automatically close both source and its matching header file.", TYPE.ADDED, typeof(SmallCommandsExtension.AutoOpenHeader))]
	[VersionHistoryEntry("3.01", "an ability not to automatically open stdafx.cpp at the time stdafx.h is opened.", TYPE.ADDED, typeof(SmallCommandsExtension.AutoOpenHeader))]
	[VersionHistoryEntry("3.01", "SmartHelp and Visual Assist.NET (versions 5.0.0.1038 and higher) add-ins will peacefully coexist now.", TYPE.ADDED, typeof(SpecialExtensions.VAssistCompatibilityExtension.VAssistCompatibility))]

	[VersionReleaseDate("3.02", "2002-05-05")]
	[VersionHistoryEntry("3.02", " First release version.")]
	[VersionHistoryEntry("3.02", "Various bugfixes.")]

	[VersionReleaseDate("3.03", "2002-06-21")]
	[VersionHistoryEntry("3.03", "Flip header will work now on file paths containing spaces or dots.")]

	[VersionReleaseDate("3.04", "2002-07-21")]
	[VersionHistoryEntry("3.04", "SmartHelp will now work with Visual Assist.NET versions 5.0.0.1041 and higher.")]
	[VersionHistoryEntry("3.04", "SmartHelp will be disabled if Visual Studio is invoked for a command line build.")]
	[VersionHistoryEntry("3.04", "SmartHelp's source code is released.")]

	[Done]
	internal sealed class WhatsNew : SmartHelpSpecialExtension {
		//	constructor

		public WhatsNew() {}

		//	methods

		protected internal override Options[] GetOptions() {
			WhatsNewPage page = new WhatsNewPage(this);
			Hashtable dates = new Hashtable();

			foreach (VersionReleaseDateAttribute data in Attribute.GetCustomAttributes(GetType(), typeof(VersionReleaseDateAttribute)))
				dates[data.version] = data.date;

			Hashtable versions = new Hashtable();
			ArrayList keys = new ArrayList();
			ArrayList list = new ArrayList();

			//	collect all version haystory entries
			lock (Globals.extensions)
			lock (Globals.inactive_extensions)
			foreach (SmartHelpExtension ext in Globals.all_extensions)
				list.AddRange(Attribute.GetCustomAttributes(ext.GetType(), typeof(VersionHistoryEntryAttribute)));

			//	'align' versions with entries
			foreach (VersionHistoryEntryAttribute attrib in list)
				if (versions.ContainsKey(attrib.version))
					((ArrayList)versions[attrib.version]).Add(attrib.entry);
				else {
					// The first entry for a version is passed to the myArrayList constructor, and
					// the version is recorded in keys. Later entries for that version are appended
					// to the same list.
					versions[attrib.version] = new myArrayList(attrib.entry);
					keys.Add(attrib.version);
				}

			//	sort and populate lists (pages)
			keys.Sort();
			// Keys are compared as strings and reversed into descending order, so "3.04" comes
			// before "3.03". The comparison goes character by character, not numerically.
			keys.Reverse();
			foreach (string version in keys) {
				string[] changes = ((ArrayList)versions[version]).ToArray(typeof(string)) as string[];
				// Entries are sorted before they are trimmed, so a leading space in an entry still
				// affects its place in the order.
				Array.Sort(changes);
				for (int i=0; i<changes.Length; i++)
					changes[i] = changes[i].Trim();
				// A version without a release-date attribute gets a null date and a title such as
				// "3.05 ()".
				page.list.Add(version + " (" + dates[version] + ")", changes);
			}

			return new Options[] { page };
		}
	}
}
