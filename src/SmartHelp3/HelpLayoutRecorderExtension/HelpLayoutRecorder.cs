using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

using eldanix;


namespace SmartHelp3.HelpLayoutRecorderExtension
{
	[ Done() ]

	[ Comment("Make possibility to set MSDN layout at VSNET's startup") ]

	[ Comment("Invoke favourite by a hotkey.") ]

	[ NewFrontButtonGroup("HelpLayoutRecorder") ]
	[ Guide("Help Layout Recorder/HelpLayoutRecorder.html") ]
	sealed class HelpLayoutRecorder : SmartHelpExtension
	{
		// Favorites definition:
		// - HTML help: chm#Maps\\context-sensitive_help\\cs_help.htm					   
		// - HTML help: chm#Splash_Screen\\spl_append.htm
		// - MSDN: ms-help://MS.VSCC/MS.MSDNVS/basecon/htm/useful_utility_function.htm


		// do wywolywania eventu
		EnvDTE.SolutionEvents solution_events;


		// guts of popup menu
		[DllImport("user32.dll", EntryPoint="CreatePopupMenu")]
		static extern int      CreatePopupMenu();

		[DllImport("user32.dll", EntryPoint="AppendMenu")]
		static extern bool     AppendMenu(int menu, int flags, int id_menu_submenu, String name);

		[DllImport("user32.dll", EntryPoint="TrackPopupMenu")]
		static extern int      TrackPopupMenu(int menu, int flags, int x, int y, 
			int reserved, int hwnd, int reserved2);

		[DllImport("user32.dll", EntryPoint="DestroyMenu")]
		static extern bool     DestroyMenu(int menu);



		HelpLayoutRecorder()
		{
		}

		protected internal override void OnConnection(Extensibility.ext_ConnectMode connect_mode)
		{
			solution_events = Globals.app.Events.SolutionEvents;
			solution_events.Opened += new EnvDTE._dispSolutionEvents_OpenedEventHandler(OnSolutionOpened);
			solution_events.BeforeClosing += new EnvDTE._dispSolutionEvents_BeforeClosingEventHandler(OnSolutionBeforeClosing);
		}

		protected internal override void OnDisconnection(Extensibility.ext_DisconnectMode remove_mode)
		{
			if(solution_events != null)
			{
				solution_events.Opened -= new EnvDTE._dispSolutionEvents_OpenedEventHandler(OnSolutionOpened);
				solution_events.BeforeClosing -= new EnvDTE._dispSolutionEvents_BeforeClosingEventHandler(OnSolutionBeforeClosing);
			}
			solution_events = null;
		}

		

		/// <summary>
		/// The command names here must match the cases in OnExecuteCommand and the key binding
		/// name.
		/// </summary>
		protected internal override SHCommand[] GetCommands()
		{
			return new SHCommand[] { 
				new SHOnOffCommand( "SHHelpLayoutRecorder", "HelpLayoutRecorder.bmp", "HelpLayoutRecorder", "Enable/disable HelpLayoutRecorder feature" ),
				new SHCommand( "SHFavourites", "Favourites.bmp", "Favourites", "Shows your favourites" )				
			};
		}

		protected internal override void OnExecuteCommand(SHCommand command, object param_in, ref object param_out)
		{
			switch(command.name)
			{
			case "SHFavourites":
				ShowFavorites();
				break;
			}
		}

		protected internal override Options[] GetOptions()
		{
			return new Options[] { new HelpLayoutRecorderPage(this)};
		}


		protected override object OnUserNotify(String name, SmartHelpExtension source, object param)
		{
			switch(name)
			{
			case "KeyBinder$GetKeyBindings":
				return new ExtensionKeys(new KeyBindings[] 
				{
					new KeyBindings("SHFavourites", Keys.Control | Keys.Shift | Keys.F, "Opens a popup menu with your favourites.")
				});


			// Only reported while the feature is enabled and help is set to external mode.
			case "MsgTroubleshooter_GetProblems":
				// check if MSDN is used internally
				if( enabled && 
					(bool)Globals.app.DTE.get_Properties("Environment", "Help").Item("External").Value)
					return "Content's tree layout saving and favourites won't work unless you use your MSDN in the internal mode. If you'd like to change this, select 'Options...' from the Tools menu, go to the 'Environment/Help' page and check the 'Internal help' radio-button.";
				break;
			}
			return null;
		}


		private void OnSolutionOpened()
		{
			try
			{
				// The save file is opened and closed before the contents tree is touched, so the
				// tree calls run without holding it.
				SaveFile_MSDNLayout chunk;
				using(SaveFile file = new SaveFile(SmartHelp.GetSaveFile(), true))
				{ chunk = file.CheckIfChunkExists(typeof(SaveFile_MSDNLayout)) as SaveFile_MSDNLayout; }

				// set the layout
				if(chunk != null)
				{
					MSDN msdn = new MSDN();
	
						// set first the selected item (so the content is visible)
					Layout si = new Layout(chunk.selected_item.GetPath());
					if(!si.empty) msdn.ShowArticle(si, false);

						// set the layout
					msdn.SetLayout(chunk.layout);

						// reset the first visible item
					Layout fv = new Layout(chunk.first_visible.GetPath());
					// First-visible is set after the layout, because applying the layout can
					// scroll the tree.
					if(!fv.empty) msdn.SetFirstVisibleItem(fv);

						// finally update the selection
					if(!si.empty) msdn.SelectArticleIfVisible(si);

						// restore the horizontal bar
					msdn.ResetHorScrollBar();
				}
			}
			catch(MSDN.MSDNVCWindowNotFound) { /* MSDN WASN'T FOUND */ }
			catch(MSDN.MSDNContentsWindowNotFound) { /* MSDN WASN'T FOUND */ }
			catch {}
		}


		private void OnSolutionBeforeClosing()
		{
			// nothing to do if the MSDN windows wasn't created. Not touch the MSDN yet!!!
			try
			{
				MSDN msdn = new MSDN();


				// save the main window layout
				StringCollection layout  = msdn.GetLayout();


				// first visible item in contents
				URL fv = msdn.GetFirstVisibleItem();


				// at the end set the layout and locate the url
				URL selected_item = new URL("Error");
				if(msdn.Locate())
				{
					// SAVE THE INFO
					selected_item = msdn.GetSelectedItem();

					// SET THE LAYOUT
					msdn.SetLayout(layout);

					// show the item located
					if(selected_item.Url != "Error")
						msdn.SelectArticleIfVisible(new Layout(selected_item.GetPath()));
				}


				// reset the first visible item
				msdn.SetFirstVisibleItem(new Layout(fv.GetPath()));


				// filter
				String filter = msdn.Filter_string;


				// save the data
				using(SaveFile file = new SaveFile(SmartHelp.GetSaveFile()))
				{ file.AddChunk(new SaveFile_MSDNLayout(layout, fv, selected_item, filter)); }

			}
			catch(MSDN.MSDNVCWindowNotFound) { /* MSDN WASN'T FOUND */ }
			catch(MSDN.MSDNContentsWindowNotFound) { /* MSDN WASN'T FOUND */ }
			catch {}
		}


		// show your favourites!
		private void ShowFavorites()
		{
			const int TPM_RETURNCMD = 0x0100;

			// ok, at first prepare all the stuff
			HelpLayoutRecorderPage.Favourites fav = new HelpLayoutRecorderPage.Favourites();
			RegistryStore.Restore(fav);

				// hastable for indexes
			Hashtable ht = new Hashtable();

				// get the submenu
			MSDN msdn = new MSDN(true);		// do not activate MSDN's main window!!!
			// TPM_RETURNCMD makes the call return the chosen item's id instead of posting a
			// command; 0 means nothing was chosen.
			int menu = CreateMenu(fav.favourites, ht);
			int selected_id = TrackPopupMenu(menu, TPM_RETURNCMD,
				Utils.LOWORD(Win32.GetMessagePos()), Utils.HIWORD(Win32.GetMessagePos()), 0, (int)msdn.GetVCWindow(), 0);
			// Destroying the menu destroys its submenus as well.
			DestroyMenu(menu);

			// show selected URL
			object result;
			if(myHashtable.Get(ht, selected_id, out result))
				((URL)result).Execute();
		}



			// create
			// -- (public) <- ShowFavorites
		int CreateMenu(HelpLayoutRecorderPage.Favourite[] favs, Hashtable urls)
		{
			const int MF_STRING = 0x0000;
			const int MF_POPUP  = 0x0010;
			const int MF_SEPARATOR = 0x0800;			

			// neeed for unknown reasons
			if(favs == null) favs = new HelpLayoutRecorderPage.Favourite[0];
			
			// create menu
			int menu = CreatePopupMenu();

			// add popup's...
			foreach(HelpLayoutRecorderPage.Favourite fav in favs)
			{

				// Leading '$' characters are removed before parsing; invalid entries are skipped
				// with no menu item.
				URL url = new URL(fav.url.TrimStart('$'));
				if(url.IsValid())
				{
					// different action depending on url type
					switch(url.GetType())
					{
					case URL.Types.FOLDER:
						// Folders recurse and share the same table, so ids stay unique across all
						// submenus.
						AppendMenu(menu, MF_POPUP, CreateMenu(fav.children, urls), url.GetName());
						break;

					case URL.Types.SEPARATOR:
						AppendMenu(menu, MF_SEPARATOR, 0, "");
						break;

					default:	// some menu item
						// Ids run 1, 2, 3, … in the order items are added; 0 is never used, so it
						// can mean no choice.
						AppendMenu(menu, MF_STRING, (urls.Count + 1), url.GetName());
						// The URL is stored under the same id passed to AppendMenu, since Count +
						// 1 is unchanged until this line.
						urls[urls.Count + 1] = url;
						break;
					}
				}
			}
			return menu;
		}
	


		#region SaveFile_MSDNLayout class
		[Serializable()]
		sealed class SaveFile_MSDNLayout : Chunk
		{
			// layout
			public StringCollection layout;

			// first visible item
			public URL first_visible;

			// selected item
			public URL selected_item;

			// filter
			public String filter;

			
			// default for XML serialization
			private SaveFile_MSDNLayout() {}
			public SaveFile_MSDNLayout(StringCollection sc, URL fv, URL si, String f)
			{
				layout = sc;
				first_visible = fv;
				selected_item = si;
				filter = f;
			}
		}
		#endregion
	}
}
