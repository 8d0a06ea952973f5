using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;


namespace eldanix
{
	/// <summary>
	/// Hosts the browser control inside a panel and owns the list of temporary files it creates,
	/// deleting them when the page is replaced or the control is disposed.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class HtmlBrowser : UserControl
	{
		#region Fields

		private readonly ArrayList temp_files = new ArrayList( );
		private HtmlBrowser_base browser;
		private Panel panel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#endregion

		#region Constructor

		public HtmlBrowser( )
		{
			InitializeComponent( );
		}

		#endregion

		#region Destructor

		/// <summary>
		/// Each stage is wrapped on its own so a failure in cleanup never stops base.Dispose from
		/// running.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					// Navigating away first releases the browser's hold on the current page, so
					// the following file deletes have a chance to succeed.
					FlushBrowser( );

					if( components != null )
						components.Dispose( );

					FlushTempFiles( );
				}
			}
			catch
			{
			}

			try
			{
				base.Dispose( disposing );
			}
			catch
			{
			}
		}

		#endregion

		#region Helper: Initialize Component

		private void InitializeComponent( )
		{
			new ResourceManager( typeof( HtmlBrowser ) );

			browser = new HtmlBrowser_base( temp_files );
			panel = new Panel( );

			try
			{
				( ( System.ComponentModel.ISupportInitialize )( browser ) ).BeginInit( );
			}
			catch
			{
			}

			panel.SuspendLayout( );
			this.SuspendLayout( );
			// 
			// browser
			// 
			browser.ContainingControl = this;
			browser.Dock = DockStyle.Fill;
			browser.Enabled = true;
			browser.Name = "browser";
			browser.Size = new System.Drawing.Size( 256, 128 );
			browser.TabIndex = 5;
			// 
			// panel
			// 
			panel.Controls.AddRange( new Control[]
				{
					this.browser
				} );
			panel.Dock = DockStyle.Fill;
			panel.Name = "panel";
			panel.Size = new System.Drawing.Size( 256, 128 );
			panel.TabIndex = 6;
			// 
			// this
			// 
			this.Controls.AddRange( new Control[]
				{
					this.panel
				} );
			this.Name = "HtmlBrowser";
			this.Size = new System.Drawing.Size( 256, 128 );
			try
			{
				( ( System.ComponentModel.ISupportInitialize )( browser ) ).EndInit( );
			}
			catch
			{
			}

			panel.ResumeLayout( false );
			this.ResumeLayout( false );
		}
		#endregion

		#region Edited Methods

		/// <summary>
		/// Aborts all file loading, and flushes the contents of HtmlBrowser.
		/// </summary>
		public void FlushBrowser( )
		{
			// Blanking the page before deleting lets files the old page had open be released.
			browser.Navigate( "about:blank" );


			FlushTempFiles( );
		}
		/// <summary>
		/// Deletes the temp files of the browser.
		/// </summary>
		private void FlushTempFiles( )
		{
			// Files that are still locked stay in the list, so a later flush can try them again;
			// the list never shrinks by losing an undeleted path.
			ArrayList undeletable_files = new ArrayList( );

			foreach( string file in temp_files )
			{
				try
				{
					System.IO.File.Delete( file );
				}
				catch
				{
				}

				// Delete does not throw for a missing file, so existence is checked afterwards to
				// tell success from a silent failure.
				if( System.IO.File.Exists( file ) )
					undeletable_files.Add( file );
			}

			temp_files.Clear( );
			temp_files.AddRange( undeletable_files );
		}

		/// <summary>
		/// Navigates the <see cref="HtmlBrowser"/> to the specified Guide.
		/// </summary>
		/// <param name="guide">The <see cref="Guide"/> that should be displayed.</param>
		public void Navigate( Guide guide )
		{
			// Every navigation starts from an empty page and an emptied temp list, so files from
			// the previous guide never accumulate.
			FlushBrowser( );

			if( guide == null )
				return;

			try
			{
				byte[] buffer;
				string html_file = CopyResource( guide.assembly, guide.html, out buffer );

				// Each map rewrites the html file on disk in turn, and the buffer carries the text
				// forward, so later maps see the replacements made by earlier ones.
				foreach( Guide_MapFileAttribute map in guide.maps )
				{
					string path = CopyResource( guide.assembly, map.resource );
					string source_code = Utils.StringFromByteArray( buffer );
					string new_code = source_code.Replace( map.pattern, path );

					// An unchanged text means the pattern was not found in the page, which is
					// reported rather than written back.
					if( source_code.GetHashCode( ) != new_code.GetHashCode( ) )
					{
						buffer = Utils.ByteArrayFromString( new_code );

						// Truncate reuses the file created by CopyResource, so the path passed to
						// the browser stays the same.
						using( System.IO.FileStream fout = new System.IO.FileStream( html_file, System.IO.FileMode.Truncate ) )
							fout.Write( buffer, 0, buffer.Length );
					}
					else
					{
						MessageBox.Show(
							"Failed while mapping '" + map.pattern + "' to '" + map.resource + "'!",
							"Features Galley error"
							);
					}
				}

				// Any failure while extracting or mapping leaves the blank page shown, with no
				// error raised to the caller.
				browser.Navigate( "file://" + html_file );
			}
			catch
			{
			}
		}

		/// <summary>
		/// Navigates to a certain url.
		/// </summary>
		/// <param name="url">The url at which to jump.</param>
		public void Navigate( string url )
		{
			Navigate( url, false );
		}

		/// <summary>
		/// Navigates to a certain url.
		/// </summary>
		/// <param name="url">The url at which to jump.</param>
		/// <param name="auto_delete">Whether the file should be deleted after use.</param>
		public void Navigate( string url, bool auto_delete )
		{
			FlushBrowser( );

			// Only paths marked for deletion are treated as local files and get the file scheme
			// prepended; other urls go through as given.
			if( auto_delete )
			{
				temp_files.Add( url );
				url = "file://" + url;
			}

			browser.Navigate( url );
		}

		#endregion

		#region CopyResource( Assembly assembly, string source, out byte[] contents )

		/// <summary>
		/// Copies a file from the distribution to a local file.
		/// Returns the path of the local file.
		/// </summary>
		/// <param name="assembly">The <see cref="System.Reflection.Assembly"/> from which to retrieve the file.</param>
		/// <param name="source">The path of the file to copy.</param>
		/// <returns>The path of the local file.</returns>
		private string CopyResource( System.Reflection.Assembly assembly, string source )
		{
			byte[] buff;

			return CopyResource( assembly, source, out buff );
		}
		/// <summary>
		/// Copies a file from the distribution to a local file.
		/// Returns the path of the local file.
		/// </summary>
		/// <param name="assembly">The <see cref="System.Reflection.Assembly"/> from which to retrieve the file.</param>
		/// <param name="source">The path of the file to copy.</param>
		/// <returns>The path of the local file.</returns>
		private string CopyResource( System.Reflection.Assembly assembly, string source, out byte[] contents )
		{
			// A null assembly falls back to the assembly that contains this code.
			if( assembly == null )
				assembly = System.Reflection.Assembly.GetExecutingAssembly( );

			using( System.IO.Stream data = assembly.GetManifestResourceStream( SmartHelp3.SmartHelp.GetFullResourceName( assembly, source ) ) )
			{
				byte[] buffer = new byte[data.Length];
				data.Read( buffer, 0, ( int )data.Length );
				// GetTempFileName creates an empty file, so that path is recorded for deletion as
				// well as the path with the extension, which is the one actually written.
				string filename = System.IO.Path.GetTempFileName( );
				this.temp_files.Add( filename );
				// The source's extension is appended so the browser can tell the file type, e.g. a
				// temp name plus ".png" for an image resource.
				filename = filename + System.IO.Path.GetExtension( source );
				this.temp_files.Add( filename );

				using( System.IO.FileStream fout = new System.IO.FileStream( filename, System.IO.FileMode.OpenOrCreate ) )
					fout.Write( buffer, 0, buffer.Length );

				contents = buffer;
				return filename;
			}
		}

		#endregion

		#region public sealed class Guide

		/// <summary>
		/// This is used as an easy way to load features guides into the <see cref="HtmlBrowser"/> class.
		/// </summary>
		[System.Runtime.InteropServices.ComVisible( false )]
		public sealed class Guide
		{
			/// <summary>
			/// The feature being represented.
			/// </summary>
			public readonly object parent;
			/// <summary>
			/// The local loccation of the html file of the guide.
			/// </summary>
			public readonly string html;
			/// <summary>
			/// An array of <see cref="Guide_MapFileAttribute"/>s.
			/// </summary>
			public readonly Guide_MapFileAttribute[] maps;
			/// <summary>
			/// The <see cref="System.Reflection.Assembly"/> from which to extract the data.
			/// </summary>
			public readonly System.Reflection.Assembly assembly;

			/// <summary>
			/// Creates a new <see cref="Guide"/> instance.
			/// </summary>
			/// <param name="parent">The feature being represented.</param>
			/// <param name="html">The local path of the html file of the guide.</param>
			/// <param name="assembly">The executing assembly of this Guide.</param>
			public Guide( object parent, string html, System.Reflection.Assembly assembly )
			{
				this.parent = parent;
				this.html = html;
				// Map attributes are read from the parent's class, so a null parent throws here.
				this.maps = ( Guide_MapFileAttribute[] )System.Attribute.GetCustomAttributes( parent.GetType( ), typeof( Guide_MapFileAttribute ) );
				this.assembly = assembly;
			}
			/// <summary>
			/// Creates a new <see cref="Guide"/> instance.
			/// </summary>
			/// <param name="parent">The feature being represented.</param>
			/// <param name="html">The local path of the html file of the guide.</param>
			public Guide( object parent, string html )
				: this( parent, html, null )
			{
			}

			public override string ToString( )
			{
				return parent.ToString( );
			}

			#region class Comparer

			/// <summary>
			/// Compares two <see cref="Guide"/> instances, using their <see cref="Guide.parent"/> as the comparing variable.
			/// </summary>
			[System.Runtime.InteropServices.ComVisible( false )]
			public sealed class Comparer : System.Collections.IComparer
			{
				/// <summary>
				/// Non-Guide or null values sort before any Guide; Guides compare by their parent's
				/// text, ignoring case.
				/// </summary>
				public int Compare( object first, object second )
				{
					Guide x = first as Guide;
					Guide y = second as Guide;

					if( x == null && y == null )
						return 0;
					if( x == null )
						return -1;
					if( y == null )
						return 1;

					return System.Collections.CaseInsensitiveComparer.Default.Compare( x.parent.ToString( ), y.parent.ToString( ) );
				}
			}

			#endregion
		}

		#endregion
	}
}
