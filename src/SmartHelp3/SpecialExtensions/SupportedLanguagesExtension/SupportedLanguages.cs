/*
 * Builds an HTML table of which extensions support which languages and shows it in the browser on
 * its options page. Columns come from language attribute types found by reflection, and rows come
 * from the non-special extensions. GenerateData fills a text grid, plus flags for the columns and
 * rows that have any support. ShowTable turns that grid into HTML, writes it to a temporary file
 * and navigates there.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Runtime.InteropServices;

namespace SmartHelp3.SpecialExtensions.SupportedLanguagesExtension {
	[NotDisableable]
	[NoBugReports]
	[Done]
	sealed class SupportedLanguages: SmartHelpSpecialExtension {
		const string html_header = @"<HTML>
												<BODY>
												<P>
													<TABLE id=""Table1"" cellSpacing=""1"" cellPadding=""1"" width=""100%"" bgColor=""aliceblue"" border=""1"">
												";
		const string table_row_begin = @"<TR>
														<TD width=""{0}%""><STRONG>{1}</STRONG></TD>
														";
		const string table_cell = @"<TD width=""{0}%"">
																<P align=""center"">{1}</P>
															</TD>
															";
		const string table_large_cell = @"<TD colSpan=""{0}"">
																		<P align=""center"">{1}</P>
																	</TD>
																	";
		const string table_row_end = @"</TR>";
		const string html_footer = @"		</TABLE>
																	</P>
																	<P align=justify>&nbsp;&nbsp;&nbsp; If you think that some other language could prosper of being 
																		supported by any of the language-dependent extensions, please write&nbsp;to the <A href=""mailto:support@helpdesk.example"">
																		support email</A>.
																	</P>
																	<P>&nbsp;</P>
																</BODY>
															</HTML>
															";



		// --------------------
		bool setup_page;


		public SupportedLanguages () {
		}



		// --------------------
		protected internal override Options[] GetOptions () {
			// This arms a one-time build: the table is generated when the new page is about to be
			// selected, not here.
			setup_page = true;
			return new Options[] {new SupportedLanguagesPage (this)};
		}



		// --------------------
		protected override object OnUserNotify (string name, SmartHelpExtension source, object param) {
			switch (name) {
				case "OptionsPageBeforeSelected":
					// The flag is cleared before building, so later selections of the same page
					// keep the loaded table. Every other message is ignored, and null is returned.
					if (setup_page  &&  param is SupportedLanguagesPage) {
						setup_page = false;
						ShowTable (((SupportedLanguagesPage)param).browser);
					}
					break;
			}
			return null;
		}

		private static void ShowTable (eldanix.HtmlBrowser browser) {
			StringBuilder wr = new StringBuilder();
			wr.Append (html_header);

			{
				string[] columns;
				bool[] used_columns, used_rows;
				// Column j of data holds the cell for language type j-1, because column 0 is the
				// extension name. That is why the row loop checks used_columns[j-1].
				string[,] data = GenerateData (out columns, out used_columns, out used_rows);

				// ----- Build first table row
				wr.AppendFormat (table_row_begin, 30 /* 30% */, ""/* empty text */);
				// Only languages that at least one extension supports get a header cell, and the
				// same header row is repeated at the bottom.
				for (int i = 0; i < columns.Length; i++)
					if (used_columns[i])
						wr.AppendFormat (table_cell, 5/* 5% */, columns[i]);
				wr.Append (table_row_end);

				// ----- Build intermediate rows
				for (int i = 0; i < data.GetLength (0); i++) {
					wr.AppendFormat (table_row_begin, 30/* 30% */, data[i,0]);

					// A row without any "+" collapses into one wide cell instead of a run of "-"
					// or "+/-" marks.
					if (used_rows[i]) {
						for (int j = 1; j < data.GetLength (1); j++)
							if (used_columns[j-1])
								wr.AppendFormat (table_cell, 5/* 5% */, data[i,j]);
					} else wr.AppendFormat (table_large_cell, 100/* 100% */, "<FONT size=2>language independent</FONT>");

					wr.Append (table_row_end);
				}

				// ----- Build last table row
				wr.AppendFormat (table_row_begin, 30 /* 30% */, ""/* empty text */);
				for (int i = 0; i < columns.Length; i++)
					if (used_columns[i])
						wr.AppendFormat (table_cell, 5/* 5% */, columns[i]);
				wr.Append (table_row_end);
			}

			wr.Append (html_footer);



			// The file that GetTempFileName creates is deleted and only its name is kept, with
			// ".html" appended so the browser treats the content as HTML.
			string filename = System.IO.Path.GetTempFileName();
			System.IO.File.Delete (filename);
			filename += ".html";
			using (StreamWriter wrr = File.CreateText (filename))
				wrr.Write (wr);
			browser.Navigate (filename, true);
		}
		private static string[,] GenerateData (out string[] columns, out bool[] used_columns, out bool[] used_rows) {
			ArrayList ls = new ArrayList();
			foreach (System.Type type in System.Reflection.Assembly.GetExecutingAssembly().GetTypes()) {
				try {
					if (!type.IsSubclassOf (typeof (SupportedLanguageAttribute)))
						continue;
					ls.Add (type);
				} catch {}
			}
			ls.Sort (new TypeComparer());

			// ----- Build columns
			System.Type[] types = (System.Type[]) ls.ToArray (typeof (System.Type));
			columns = new string[types.Length];
			for (int i=0; i<types.Length; i++)
				try {
					// A column title is the ToString of an instance made with the parameterless
					// constructor. If that fails, the type name is used.
					columns [i] = ((Attribute)types[i].GetConstructor (System.Type.EmptyTypes).Invoke (null)).ToString();
				} catch {
					columns[i] = types[i].Name;
				}

			// Both lists stay locked while the grid is filled, so all_extensions cannot change
			// between sizing the arrays and filling them.
			lock (Globals.extensions) lock (Globals.inactive_extensions) {
				// ----- Secondly, get the extensions and sort them by name
				ArrayList extensions = new ArrayList();
				foreach (SmartHelpExtension ext in Globals.all_extensions)
					if (!(ext is SmartHelpSpecialExtension))
						extensions.Add (ext);
				extensions.Sort (new SmartHelpExtension.Comparer());

				used_columns = new bool[types.Length];
				used_rows = new bool[extensions.Count];
				string[,] ret = new string[extensions.Count, types.Length + 1];
				int row = 0;
				foreach (SmartHelpExtension ext in extensions) {
					System.Type type = ext.GetType();
					bool mostly_independent = Attribute.IsDefined (type, typeof (MostlyLanguageIndependentAttribute));
					ret[row, 0] = ext.ToString();
					for (int i = 0; i < types.Length; i++) {
						bool supported = Attribute.IsDefined (type, types[i]);
						// Take languages A and B, and an extension marked for A and
						// MostlyLanguageIndependent. Its row is name, "+", "+/-". That row and
						// column A get flagged as used.
						ret[row, i+1] = supported? "+": (mostly_independent? "+/-": "-");
						if (supported) {
							used_columns[i] = true;
							used_rows[row] = true;
						}
					}

					row++;
				}

				return ret;
			}
		}
		/// <summary>
		/// Orders language types by their short Name, which fixes the left-to-right column order.
		/// </summary>
		sealed class TypeComparer: IComparer {
			public int Compare (object x, object y) {
				return ((System.Type)x).Name.CompareTo (((System.Type)y).Name);
			}
		}
	}
}
namespace SmartHelp3 {
	/// <summary>
	/// Class-only marker read by GenerateData: languages the extension lacks show "+/-" instead of
	/// "-".
	/// </summary>
	[ComVisible (false)]
	[AttributeUsage (AttributeTargets.Class)]
	public sealed class MostlyLanguageIndependentAttribute: Attribute {
	}
}
