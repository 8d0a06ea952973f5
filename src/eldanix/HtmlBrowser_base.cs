/*
 * Hosts an ActiveX control in Windows Forms through AxHost and relays its navigation events to
 * .NET handlers. A url given before the window handle exists is only stored and is opened once the
 * handle is created. If no url was stored, the buffered html text is first written to a temp file,
 * which is added to the shared temp_files list. Each completed navigation re-activates the control
 * when requested, deletes that file and applies any buffered body text.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;


namespace eldanix
{
	[System.Runtime.InteropServices.ComVisible( false )]
	public class HtmlBrowser_base : AxHost, IWebBrowserEvents
	{
		/// <summary>
		/// Passed to DoVerb to in-place activate the control once Activate has set the flag.
		/// </summary>
		private const int OLEIVERB_INPLACEACTIVATE = -4;

		public HtmlBrowser_base( ArrayList temp_files )
			: base( "8856f961-340a-11d0-a96b-00c04fd705a2" )
		{
			this.temp_files = temp_files;

			this.HandleCreated += Me_HandleCreated;
			NavigateComplete += Me_NavigateComplete;
		}

		#region BeforeNavigate

		private BrowserNavigateEventHandler before_navigate;
		public event BrowserNavigateEventHandler BeforeNavigate
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			add { before_navigate += value; }
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			remove { before_navigate -= value; }
		}

		#endregion
		#region NavigateComplete

		private BrowserNavigateEventHandler navigate_complete;
		public event BrowserNavigateEventHandler NavigateComplete
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			add { navigate_complete += value; }
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			remove { navigate_complete -= value; }
		}

		#endregion

		public void Activate( )
		{
			this.activate = true;
		}

		public void Navigate( string url )
		{
			// Before the handle exists only the latest url is kept; Me_HandleCreated navigates to
			// it.
			if( !this.IsHandleCreated )
			{
				this.url = url;
				return;
			}

			try
			{
				// No flags, and empty frame, post data and headers; any failure is swallowed.
				object flags = 0, target_frame_name = string.Empty, post_data = string.Empty, headers = string.Empty;
				control.Navigate( url, ref flags, ref target_frame_name, ref post_data, ref headers );
			}
			catch
			{
			}
		}
		public void SetHtmlText( string text )
		{
			// Only Me_HandleCreated turns this text into a page, and only if no url was stored by
			// then.
			this.html = text;
		}

		public void SetBodyText( string text )
		{
			try
			{
				// Writes straight into the body's inner HTML when control, document and body all
				// exist; otherwise the text waits in body for the next completed navigation.
				if( this.control != null )
				{
					IHTMLDocument2 doc = control.GetDocument( );

					if( doc != null )
					{
						IHTMLElement el = doc.GetBody( );

						if( el != null )
						{
							if( this.activate )
								this.DoVerb( OLEIVERB_INPLACEACTIVATE );

							el.SetInnerHTML( text );

							return;
						}
					}
				}

				this.body = text;
			}
			catch
			{
			}
		}

		private void Me_HandleCreated( object s, EventArgs e )
		{
			// Unsubscribes first, so the deferred navigation runs for the first handle only.
			this.HandleCreated -= Me_HandleCreated;

			// An empty url means Navigate was never called before the handle existed, so the html
			// text becomes the page.
			if( this.url == string.Empty )
			{
				this.url = System.IO.Path.GetTempFileName( );
				this.temp_files.Add( this.url );

				System.IO.StreamWriter fout = new System.IO.StreamWriter( this.url, false );

				fout.WriteLine( this.html );
				fout.Flush( );
				fout.Close( );
			}

			this.Navigate( this.url );
		}
		private void Me_NavigateComplete( object s, BrowserNavigateEventArgs e )
		{
			try
			{
				if( this.activate )
					this.DoVerb( OLEIVERB_INPLACEACTIVATE );

				// While html is non-empty, the file named by url is deleted and html cleared, so
				// the deletion happens once per text.
				if( this.html != string.Empty )
				{
					System.IO.File.Delete( this.url );
					this.html = string.Empty;
				}
				if( this.body != string.Empty )
				{
					this.SetBodyText( this.body );
					this.body = string.Empty;
				}
			}
			catch
			{
			}
		}

		protected override void CreateSink( )
		{
			try
			{
				// Connects this object as the IWebBrowserEvents sink; the cookie is kept for
				// DetachSink.
				cookie = new ConnectionPointCookie( GetOcx( ), this, typeof( IWebBrowserEvents ) );
			}
			catch
			{
			}
		}

		protected override void DetachSink( )
		{
			try
			{
				cookie.Disconnect( );
			}
			catch
			{
			}
		}

		protected override void AttachInterfaces( )
		{
			try
			{
				// If the cast fails, control stays null and SetBodyText buffers text instead.
				control = ( IWebBrowser )GetOcx( );
			}
			catch
			{
			}
		}

		protected override bool IsInputKey( Keys keyData )
		{
			// Escape is not claimed as an input key; other keys follow AxHost.
			if( keyData == Keys.Escape )
				return false;
			return base.IsInputKey( keyData );
		}

		IWebBrowser control = null;
		ConnectionPointCookie cookie;

		bool activate = false;
		string url = string.Empty;
		string html = string.Empty;
		string body = string.Empty;

		readonly ArrayList temp_files;

		#region IWebBrowserEvents Members

		public void RaiseBeforeNavigate( string url, int flags, string targetFrameName, ref Object postData, string headers, ref bool cancel )
		{
			BrowserNavigateEventArgs e = new BrowserNavigateEventArgs( url, false );

			if( this.before_navigate != null )
				this.before_navigate( this, e );

			// Handlers may set Cancel; its final value goes back through the ref parameter.
			cancel = e.Cancel;
		}

		public void RaiseNavigateComplete( string url )
		{
			BrowserNavigateEventArgs e = new BrowserNavigateEventArgs( url, false );

			if( this.navigate_complete != null )
				this.navigate_complete( this, e );
		}

		#endregion
	}

	#region Guide Map Resource

	/// <summary>
	/// Maps a pattern in a guide's html file to an embedded resource.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible( false )]
	[AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
	public sealed class Guide_MapFileAttribute : System.Attribute
	{
		public static readonly Guide_MapFileAttribute[] empty = new Guide_MapFileAttribute[0];

		/// <summary>
		/// The name of the resource whose extracted file replaces the pattern.
		/// </summary>
		public readonly string resource;
		/// <summary>
		/// The pattern of the referenced content in the guide's html file.
		/// </summary>
		public readonly string pattern;

		/// <summary>
		/// Resource comes first, pattern second; HtmlBrowser.Navigate replaces the pattern in the
		/// html with the extracted resource's file path.
		/// </summary>
		public Guide_MapFileAttribute( string destination_resource, string source_pattern )
		{
			this.resource = destination_resource;
			this.pattern = source_pattern;
		}
	}

	#endregion

	#region class BrowserNavigateEventArgs

	/// <summary>
	/// Not derived from EventArgs; Url is fixed, while Cancel stays writable so BeforeNavigate
	/// handlers can veto.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible( false )]
	public sealed class BrowserNavigateEventArgs
	{
		private string url;
		private bool cancel;

		public BrowserNavigateEventArgs( string url, bool cancel )
		{
			this.url = url;
			this.cancel = cancel;
		}

		public string Url
		{
			get { return url; }
		}

		public bool Cancel
		{
			get { return cancel; }
			set { cancel = value; }
		}
	}

	#endregion
}
