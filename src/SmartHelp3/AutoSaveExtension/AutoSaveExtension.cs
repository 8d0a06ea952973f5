/*
 * Saves modified documents and projects periodically on a background thread while a solution is
 * open. Opening the solution, connecting with a solution already open, and applying options each
 * stop any running worker and start a new one; closing the solution and disconnecting stop it.
 * Each round, the worker sleeps autosave_period milliseconds and skips the round if the options
 * dialog is open. Otherwise, under lock(this), it broadcasts before and after notifications around
 * saving each changed, writable document that exists on disk, optionally skipping files in the
 * temp directory, and then saves unsaved projects. When documents were saved, the count is shown
 * in the status bar, and a second thread clears it after a delay unless the text has changed in
 * the meantime.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using eldanix;

namespace SmartHelp3.AutoSaveExtension
{
	[Done]
	[Guide("...AutoSave.html")]
	sealed class AutoSave : SmartHelpExtension
	{
		/// <summary>
		/// Names broadcast around each save round so that other extensions can react.
		/// </summary>
		public static readonly string MSG_AUTOSAVE_BEFORE = "AutoSave_Before";
		public static readonly string MSG_AUTOSAVE_AFTER = "AutoSave_After";

		/// <summary>
		/// Milliseconds the status bar message stays up.
		/// </summary>
		const int statusbarclear_delay = 6000;	// 1s = 1000

		/// <summary>
		/// Milliseconds between rounds; the options trackbar limits it to 60000 through 3600000.
		/// </summary>
		[MapTarget] volatile int autosave_period;
		[MapTarget] volatile bool dont_save_temporaries;

		EnvDTE.SolutionEvents solution_events;
		Thread thread;
		/// <summary>
		/// Volatile because both the worker and the clearing thread write it.
		/// </summary>
		volatile Thread clear_statusbar_thread;
		/// <summary>
		/// The text last posted, so the clearing thread only erases its own message.
		/// </summary>
		string statusbar_text;

		AutoSave()
		{
			autosave_period = 360000;	// 6 minutes
			dont_save_temporaries = true;
		}

		protected internal override void OnConnection(Extensibility.ext_ConnectMode connect_mode)
		{
			solution_events = Globals.app.Events.SolutionEvents;
			solution_events.Opened += new EnvDTE._dispSolutionEvents_OpenedEventHandler(OnSolutionOpened);
			solution_events.BeforeClosing += new EnvDTE._dispSolutionEvents_BeforeClosingEventHandler(OnSolutionBeforeClosing);
			// Turned on while a solution is open, it starts saving at once.
			if(Globals.app.Solution.IsOpen)
				OnSolutionOpened();
		}

		protected internal override void OnDisconnection(Extensibility.ext_DisconnectMode remove_mode)
		{
			solution_events.Opened -= new EnvDTE._dispSolutionEvents_OpenedEventHandler(OnSolutionOpened);
			solution_events.BeforeClosing -= new EnvDTE._dispSolutionEvents_BeforeClosingEventHandler(OnSolutionBeforeClosing);
			solution_events = null;
			// Stops the worker even when no solution-close event arrives.
			OnSolutionBeforeClosing();
		}

		protected internal override SHCommand[] GetCommands()
		{
			return new SHCommand[]
			{
				new SHOnOffCommand("SHAutoSave", "...AutoSave.bmp", "AutoSave", "Enable/disable the AutoSave feature")
			};
		}

		protected internal override Options[] GetOptions()
		{
			return new Options[]
			{
				new AutoSavePage(this)
			};
		}

		protected override object OnUserNotify(string name, SmartHelpExtension source, object param)
		{
			switch(name)
			{
				case "OptionsApplyAfter":
					// Restarts the worker so that the next save waits the newly applied period
					// from now.
					OnSolutionBeforeClosing();
					if(Globals.app.Solution.IsOpen)
						OnSolutionOpened();
					break;
			}
			return null;
		}

		private void OnSolutionOpened()
		{
			// Stops any earlier worker first, so a repeated open doesn't leave two workers
			// running.
			OnSolutionBeforeClosing();

			thread = new Thread(new ThreadStart(AutoSave_thread));
			thread.Name = "SmartHelpExtension_AutoSave";
			thread.Start();
		}

		private void OnSolutionBeforeClosing()
		{
			if(thread != null)
			{
				// The worker holds the same lock during a save round, so the abort can only land
				// while it sleeps between rounds. Join(100) caps the wait.
				lock(this)
				{
					thread.Abort();
					thread.Join(100);
				}
				thread = null;
			}
		}

		private void AutoSave_thread()
		{
			// The catch keeps the loop alive after a failed round. A ThreadAbortException is
			// raised again at the end of the catch, so Abort still ends the thread.
			while(true)
				try
				{
					Thread.Sleep(autosave_period);

					// check whether the main options page isn't opened
					if(Globals.options != null)
						continue;

					lock(this)
					{
						BroadcastUserNotification(MSG_AUTOSAVE_BEFORE);

						int saved = 0;
						// GetTempPath ends in a separator, and GetDirectoryName strips it, so
						// "C:\Temp\" becomes "C:\Temp" for comparison with each document's folder.
						string tempdir = Path.GetFullPath(Path.GetDirectoryName(Path.GetTempPath()));

						// DTE collections are 1-based.
						for(int i=1 ; i<=Globals.app.Documents.Count ; i++)
						{
							EnvDTE.Document doc = Globals.app.Documents.Item(i);
							try
							{
								if(doc.Saved || doc.ReadOnly)
									continue;

								// Skips documents that were never written to disk.
								if(!File.Exists(doc.FullName))
									continue;

								if(dont_save_temporaries && object.Equals(tempdir, Path.GetFullPath(Path.GetDirectoryName(doc.FullName))))
									continue;

								if(doc.Save("") == EnvDTE.vsSaveStatus.vsSaveSucceeded)
									saved++;
							}
							catch {}
						}

						// Save also the projects.
						try 
						{
							EnvDTE.Solution sln = Globals.app.Solution;
							if ( sln.IsOpen )
							{
								foreach ( EnvDTE.Project project in sln.Projects )
								{
									if ( ! project.Saved ) project.Save("");
								}
							}
						}
						catch {}

						if(saved > 0)
						{
							// For example, 1 gives "1 file auto-saved..." and 3 gives "3 files
							// auto-saved...".
							statusbar_text = saved.ToString() + " file" + (saved!=1 ? "s" : "") + " auto-saved...";
							Globals.app.StatusBar.Text = statusbar_text;

							// Only the newest message's clearing thread is kept alive.
							if(clear_statusbar_thread != null)
								clear_statusbar_thread.Abort();

							clear_statusbar_thread = new Thread(new ThreadStart(ClearStatusBar_thread));
							clear_statusbar_thread.Name = "SmartHelpExtension_AutoSave_ClearStatusBar";
							clear_statusbar_thread.Start();
						}

						BroadcastUserNotification(MSG_AUTOSAVE_AFTER);
					}
				}
				catch {}
		}

		private void ClearStatusBar_thread()
		{
			Thread.Sleep(statusbarclear_delay);

			if(statusbar_text == Globals.app.StatusBar.Text)	// if there is another text already, don't remove it!
				Globals.app.StatusBar.Text = "";

			clear_statusbar_thread = null;
		}
	}

	[OptionsIcon("...AutoSave.bmp")]
	class AutoSavePage : Options
	{
		/// <summary>
		/// Bound to dont_save_temporaries, which the worker checks against the temp directory.
		/// </summary>
		[MapTo("dont_save_temporaries")] System.Windows.Forms.CheckBox dont_save_unnamed;
		[MapTo("autosave_period")] System.Windows.Forms.TrackBar trackbar;
		System.Windows.Forms.Label trackbar_label;
		System.Windows.Forms.Label label2;
		System.ComponentModel.Container components = null;

		public AutoSavePage(SmartHelpExtension parent) : base(parent)
		{
			InitializeComponent();
			UpdateTrackbarLabel();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			this.dont_save_unnamed = new System.Windows.Forms.CheckBox();
			this.trackbar = new System.Windows.Forms.TrackBar();
			this.trackbar_label = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.trackbar)).BeginInit();
			this.SuspendLayout();
			// 
			// dont_save_unnamed
			// 
			this.dont_save_unnamed.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.dont_save_unnamed.Location = new System.Drawing.Point(8, 80);
			this.dont_save_unnamed.Name = "dont_save_unnamed";
			this.dont_save_unnamed.Size = new System.Drawing.Size(180, 24);
			this.dont_save_unnamed.TabIndex = 3;
			this.dont_save_unnamed.Text = "Don't save &unnamed files";
			this.dont_save_unnamed.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// trackbar
			// 
			this.trackbar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.trackbar.LargeChange = 300000;
			this.trackbar.Location = new System.Drawing.Point(20, 32);
			this.trackbar.Maximum = 3600000;
			this.trackbar.Minimum = 60000;
			this.trackbar.Name = "trackbar";
			this.trackbar.Size = new System.Drawing.Size(100, 45);
			this.trackbar.SmallChange = 60000;
			this.trackbar.TabIndex = 1;
			this.trackbar.TickFrequency = 300000;
			this.trackbar.Value = 60000;
			this.trackbar.Scroll += new System.EventHandler(this.trackbar_Scroll);
			// 
			// trackbar_label
			// 
			this.trackbar_label.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.trackbar_label.Location = new System.Drawing.Point(120, 32);
			this.trackbar_label.Name = "trackbar_label";
			this.trackbar_label.Size = new System.Drawing.Size(112, 23);
			this.trackbar_label.TabIndex = 2;
			this.trackbar_label.Text = "every 1 minute";
			this.trackbar_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 4);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(120, 23);
			this.label2.TabIndex = 0;
			this.label2.Text = "Auto-save period:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// AutoSavePage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.trackbar_label,
				this.dont_save_unnamed,
				this.label2,
				this.trackbar});
			this.Name = "AutoSavePage";
			this.Size = new System.Drawing.Size(240, 108);
			((System.ComponentModel.ISupportInitialize)(this.trackbar)).EndInit();
			this.ResumeLayout(false);
		}

		public override string ToString()
		{
			return "Auto-save";
		}

		private void trackbar_Scroll(object sender, System.EventArgs e)
		{
			UpdateTrackbarLabel();
			Modified();
		}

		private void UpdateTrackbarLabel()
		{
			// Rounds to the nearest minute: 90000 ms gives 120000/60000 = 2, and 60000 gives 1.
			int minutes = (trackbar.Value+30000)/60000;

			switch(minutes)
			{
				case 1:
					trackbar_label.Text = "every 1 minute";
					break;
				case 60:
					trackbar_label.Text = "every hour";
					break;
				default:
					trackbar_label.Text = "every " + minutes.ToString() + " minutes";
					break;
			}
		}

		/// <summary>
		/// Refreshes the label after the stored period has been loaded into the trackbar.
		/// </summary>
		protected internal override void SuckConfig()
		{
			UpdateTrackbarLabel();
		}
	}
}
