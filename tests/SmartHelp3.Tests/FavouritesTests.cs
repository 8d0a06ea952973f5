/*
 * Tests the favourites page of the help layout recorder and the URL type its entries are made of,
 * driving the page type and its private members through reflection. The page's list box holds
 * favourites as flat strings whose leading '$'s mark depth. PlantConfig writes them to the store,
 * eldanix.RegistryStore reads them back as a tree, and SuckConfig rebuilds the flat list from it.
 * Two tests call modify_Click while a timer or OnDialog answers the modal dialog it opens.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using SmartHelp3;
using Xunit;
using static SmartHelp3.Tests.Shared;

namespace SmartHelp3.Tests
{
	public class FavouritesTests
	{
		/// <summary>
		/// Non-public instance members are included because the page type and the methods called on
		/// it are reached only by reflection.
		/// </summary>
		const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		/// <summary>
		/// Looked up by name; GetType returns null if no such type exists, and then every test here
		/// fails in NewPage.
		/// </summary>
		static readonly Type page_type = typeof(SmartHelp).Assembly.GetType("SmartHelp3.HelpLayoutRecorderExtension.HelpLayoutRecorderPage");

		/// <summary>
		/// Passes one argument, null, to the page's constructor; the cast requires the page to
		/// derive from Options.
		/// </summary>
		static Options NewPage() { return (Options)Activator.CreateInstance(page_type, any, null, new object[] { null }, null); }
		static ListBox List(Options page) { return (ListBox)page.Controls["favorites"]; }
		/// <summary>
		/// This Call, not the one imported from Shared, is used in this class: it looks the method
		/// up on page_type and drops the result.
		/// </summary>
		static void Call(Options page, string method, params object[] args) { page_type.GetMethod(method, any).Invoke(page, args); }

		static string[] Items(Options page)
		{
			ListBox list = List(page);
			string[] items = new string[list.Items.Count];
			list.Items.CopyTo(items, 0);
			return items;
		}

		/// <summary>
		/// Walks the stored tree depth first, yielding each node's url before those of its
		/// children.
		/// </summary>
		static IEnumerable<string> Urls(Array favourites)
		{
			foreach(object f in favourites)
			{
				yield return (string)Get(f, "url");
				foreach(string u in Urls((Array)Get(f, "children")))
					yield return u;
			}
		}

		[Fact]
		public void FavouritesPage_StoresTheFlatListAsATreeAndReadsItBack()
		{
			// Levels are leading '$'s: two sibling folders with children, inside a top-level folder.
			string[] flat = {
				"FLD://Help/",
				"$" + new URL(URL.Types.MSDN, "Article", "0:QQ==.1:Qg==", true),
				"$FLD://First/",
				"$$" + new URL(URL.Types.HTMLHELP, "Topic", @"c:\h.chm::/a.htm", false),
				"$FLD://Second/",
				"$$SEP://<separator>/",
				"$$DOC://Doc/d.txt",
				"TOOL://Editor/e.exe",
			};
			// The page is disposed after PlantConfig, so the checks below see only what was
			// written to the store.
			using(Options page = NewPage())
			{
				List(page).Items.AddRange(flat);
				Call(page, "PlantConfig");
			}
			// Stored, an item's level is its place in the tree: no url keeps a level marker.
			object stored = Activator.CreateInstance(page_type.GetNestedType("Favourites", any));
			eldanix.RegistryStore.Restore(stored);
			// Covers nested urls too, so a '$' kept at any depth fails the test.
			Assert.DoesNotContain(Urls((Array)Get(stored, "favourites")), u => u.StartsWith("$"));
			using(Options page = NewPage())
			{
				// A fresh page reads the store. An equal array, order included, shows that each
				// level was rebuilt from tree depth alone.
				Call(page, "SuckConfig");
				Assert.Equal(flat, Items(page));
			}
		}

		[Fact]
		public void FavouritesPage_RenameConfirmedRenamesTheFolderInPlace()
		{
			using(Options page = NewPage())
			using(Timer timer = new Timer())
			{
				List(page).Items.AddRange(new object[] { "SEP://<separator>/", "$FLD://Old/", "$$DOC://Doc/d.txt" });
				List(page).SelectedIndex = 1;
				// Counts the ticks that found the Rename form: the first types the name and
				// presses OK, and any later one closes the form.
				int ticks = 0;
				timer.Interval = 100;
				timer.Tick += delegate
				{
					foreach(Form f in Application.OpenForms)
						if(f.Name == "Rename")
						{
							if(ticks++ == 0)
							{
								// The slash must come back encoded as "$$" in the stored folder
								// text, as the expected list shows.
								f.Controls["text"].Text = "New/Name";
								f.AcceptButton.PerformClick();
							}
							else
								f.Close();	// OK did not close it
							break;
						}
				};
				timer.Start();
				// This blocks in the dialog's modal loop; the timer's ticks, run on the same
				// thread, are what end it.
				Call(page, "modify_Click", null, null);
				// Only the selected folder changes; its level marker and the child below it stay
				// as they were.
				Assert.Equal(new string[] { "SEP://<separator>/", "$FLD://New$$Name/", "$$DOC://Doc/d.txt" }, Items(page));
			}
		}

		[Fact]
		public void FavouritesPage_ModifyAcceptsAnMSDNFavouriteAsItIs()
		{
			string article = new URL(URL.Types.MSDN, "Article", "0:QQ==.1:Qg==", true).ToString();
			VisualStudio.Host host = VisualStudio.Host.Start(new Connect());
			try
			{
				using(Options page = NewPage())
				{
					List(page).Items.Add(article);
					List(page).SelectedIndex = 0;
					// Only the Expand box is changed: name and path come filled in.
					Func<Exception> done = OnDialog("AddFavorite", f =>
					{
						((CheckBox)f.Controls["expand"]).Checked = false;
						f.AcceptButton.PerformClick();
					});
					Call(page, "modify_Click", null, null);
					// done() is null only if the dialog showed and the action threw nothing.
					Assert.Null(done());
					// The only change is the last constructor argument, expand, from true to
					// false.
					Assert.Equal(new string[] { new URL(URL.Types.MSDN, "Article", "0:QQ==.1:Qg==", false).ToString() }, Items(page));
				}
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		[Fact]
		public void URL_BuildsEncodedAndParsesBack_ValidityByType()
		{
			URL u = new URL(URL.Types.HTMLHELP, "a/b", @"c:\h.chm::/x.htm", false);
			// Worked example: type tag, "://", the name with '/' as "$$", one '/', then the path
			// with '/' as "$$".
			Assert.Equal(@"HH://a$$b/c:\h.chm::$$x.htm", u.ToString());
			Assert.Equal(URL.Types.HTMLHELP, u.GetType());
			Assert.Equal("a/b", u.GetName());
			Assert.Equal(@"c:\h.chm::/x.htm", u.GetPath());
			Assert.False(u.GetExpand());
			Assert.True(u.IsValid());

			// A lower-case "msdn:e//" prefix parses as MSDN with expand set.
			URL m = new URL("msdn:e//Name/0:QQ==");
			Assert.Equal(URL.Types.MSDN, m.GetType());
			Assert.True(m.GetExpand());

			// Only MSDN expands; every type but folder and separator needs a name and a path.
			Assert.False(u.Construct(URL.Types.DOC, "n", "p", true));
			// A failed Construct leaves Url empty.
			Assert.Equal("", u.Url);
			Assert.False(u.Construct(URL.Types.DOC, "n", "", false));
			Assert.False(new URL("DOC://n/").IsValid());
			Assert.False(new URL("XYZ://n/p").IsValid());
			Assert.True(new URL(URL.Types.FOLDER, "F", "", false).IsValid());
			Assert.False(new URL(URL.Types.FOLDER, "", "", false).IsValid());
			// A separator is valid whatever its name and path.
			Assert.True(new URL(URL.Types.SEPARATOR, "x", "y", false).IsValid());

			// The recorder's "Error" (nothing located) has no path, so nothing is restored from it.
			URL error = new URL("Error");
			Assert.False(error.IsValid());
			Assert.True(new Layout(error.GetPath()).empty);
		}
	}
}
