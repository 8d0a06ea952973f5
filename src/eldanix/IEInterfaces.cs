using System;
using System.Runtime.InteropServices;


namespace eldanix
{
	// The parts of Internet Explorer's browser and document interfaces that HtmlBrowser_base uses.
	// They are bound through IDispatch with IE's dispids, so only the members used are declared.

	#region interface IWebBrowser

	/// <summary>
	/// IWebBrowser of the WebBrowser control (shdocvw.dll).
	/// </summary>
	[ComImport, Guid( "EAB22AC1-30C1-11CF-A7EB-0000C05BAE0B" ), InterfaceType( ComInterfaceType.InterfaceIsIDispatch )]
	public interface IWebBrowser
	{
		/// <summary>
		/// Every argument after the url is optional; empty variants ask for the defaults.
		/// </summary>
		[DispId( 104 )]
		void Navigate( string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers );

		/// <summary>
		/// The document shown; null while none is loaded.
		/// </summary>
		[DispId( 203 )]
		IHTMLDocument2 Document { get; }
	}

	#endregion
	#region interface IWebBrowserEvents

	/// <summary>
	/// DWebBrowserEvents, the control's first event interface. Events not declared here are
	/// answered DISP_E_MEMBERNOTFOUND, which the control ignores.
	/// </summary>
	[ComImport, Guid( "EAB22AC2-30C1-11CF-A7EB-0000C05BAE0B" ), InterfaceType( ComInterfaceType.InterfaceIsIDispatch )]
	public interface IWebBrowserEvents
	{
		/// <summary>
		/// BeforeNavigate: setting cancel stops the navigation.
		/// </summary>
		[DispId( 100 )]
		void RaiseBeforeNavigate( string url, int flags, string targetFrameName, ref object postData, string headers, ref bool cancel );

		/// <summary>
		/// NavigateComplete: the new document has started to load.
		/// </summary>
		[DispId( 101 )]
		void RaiseNavigateComplete( string url );
	}

	#endregion
	#region interface IHTMLDocument2

	/// <summary>
	/// IHTMLDocument2 of mshtml.dll.
	/// </summary>
	[ComImport, Guid( "332C4425-26CB-11D0-B483-00C04FD90119" ), InterfaceType( ComInterfaceType.InterfaceIsIDispatch )]
	public interface IHTMLDocument2
	{
		/// <summary>
		/// The body element; null until the document has parsed it.
		/// </summary>
		[DispId( 1004 )]
		IHTMLElement body { get; }
	}

	#endregion
	#region interface IHTMLElement

	/// <summary>
	/// IHTMLElement of mshtml.dll.
	/// </summary>
	[ComImport, Guid( "3050F1FF-98B5-11CF-BB82-00AA00BDCE0B" ), InterfaceType( ComInterfaceType.InterfaceIsIDispatch )]
	public interface IHTMLElement
	{
		/// <summary>
		/// Replaces the content of the element with the html text.
		/// </summary>
		[DispId( -2147417086 )]
		string innerHTML { set; }
	}

	#endregion
	#region class IEInterfacesCalls

	/// <summary>
	/// The method forms HtmlBrowser_base calls. Document, body and innerHTML are properties in IE,
	/// so over IDispatch they must be read as property gets and written as a property put,
	/// which is what these do.
	/// </summary>
	[ComVisible( false )]
	public static class IEInterfacesCalls
	{
		public static IHTMLDocument2 GetDocument( this IWebBrowser browser )
		{
			return browser.Document;
		}

		public static IHTMLElement GetBody( this IHTMLDocument2 document )
		{
			return document.body;
		}

		public static void SetInnerHTML( this IHTMLElement element, string html )
		{
			element.innerHTML = html;
		}
	}

	#endregion
}
