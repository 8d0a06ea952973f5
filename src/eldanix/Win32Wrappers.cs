/*
 * Managed wrappers over Win32 for heap memory, window handles, geometry and scroll structures, and
 * attribute-driven message handling. Win32MsgDispatcher scans a control's type for methods marked
 * with Win32Msg. It turns each attribute into one entry per message number and checks the
 * handler's return type and parameter list against a signature map. At run time it invokes the
 * matching handlers with arguments unpacked from WParam and LParam. WMForm feeds its WndProc and
 * PreProcessMessage calls into a dispatcher, and WPARAM and LPARAM split 32-bit values into the
 * 16-bit halves those handlers receive.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Drawing;
using System.Configuration.Install;
using System.IO;

namespace eldanix
{
	#region Win32
	public partial class Win32
	{
		/// <summary>
		/// The private constructor keeps Win32 from being created outside the class.
		/// </summary>
		private Win32() {}

		#region Delegate Declarations
		[ComVisible(false)]
		public delegate bool WNDENUMPROC(int hwnd, int param);

		[ComVisible(false)]
		public delegate bool PROPENUMPROCEX(int hwnd, string str, uint data, int param);

		[ComVisible(false)]
		public delegate uint HookProc(int code, uint wparam, uint lparam);

		#endregion

	} // class Win32
	#endregion

	#region Memory
	[ComVisible(false)]
	public unsafe class Memory
	{
		/// <summary>
		/// Every Alloc and ReAlloc passes this flag, so new memory and the bytes added by growing a
		/// block come back zero-filled.
		/// </summary>
		const int HEAP_ZERO_MEMORY = 8;

		/// <summary>
		/// Heap handle used by the instance methods; the default constructor takes the process
		/// heap, and nothing here destroys the heap.
		/// </summary>
		private int heap;

		public Memory()
		{
			heap = Win32.GetProcessHeap();
		}

		public Memory(int heap)
		{
			this.heap = heap;
		}

		public static Memory @default = new Memory();

		public void* Alloc(int size)
		{
			// HeapAlloc signals failure with null, which becomes OutOfMemoryException, so callers
			// never receive a null block.
			void* r = Win32.HeapAlloc(heap, HEAP_ZERO_MEMORY, size);
			if(r == null)
				throw new OutOfMemoryException();
			return r;
		}

		public static void* Alloc(int heap, int size)
		{
			void* r = Win32.HeapAlloc(heap, HEAP_ZERO_MEMORY, size);
			if(r == null)
				throw new OutOfMemoryException();
			return r;
		}

		/// <summary>
		/// Handles overlapping ranges: when the source lies above the destination it copies
		/// forward, and otherwise backward from the end, so no byte is overwritten before it is
		/// read. With src=100, dst=102 and count=4, the writes run 105←103, 104←102, 103←101,
		/// 102←100. Equal pointers or a count of 0 copy nothing.
		/// </summary>
		public static void Copy(void* src, void* dst, int count)
		{
			byte *p1 = (byte*) src;
			byte *p2 = (byte*) dst;
			if(p1 > p2)
			{
				while(count != 0)
				{
					*p2++ = *p1++;
					count--;
				}
			}
            else if(p1 < p2)
			{
				p1 += count;
				p2 += count;
				while(count != 0)
				{
					*--p2 = *--p1;
					count--;
				}
			}
		}

		public void Free(void* block)
		{
			// A false result from HeapFree, such as for a block not from this heap, becomes
			// InvalidOperationException.
			if(!Win32.HeapFree(heap, 0, block))
				throw new InvalidOperationException();
		}

		public static void Free(int heap, void* block)
		{
			if(!Win32.HeapFree(heap, 0, block))
				throw new InvalidOperationException();
		}

		public void* ReAlloc(void* block, int size)
		{
			// The block may move, so callers must use the returned pointer; on failure the
			// original block is left as it was.
			void* r = Win32.HeapReAlloc(heap, HEAP_ZERO_MEMORY, block, size);
			if(r == null)
				throw new OutOfMemoryException();
			return r;
		}

		public static void* ReAlloc(int heap, void* block, int size)
		{
			void* r = Win32.HeapReAlloc(heap, HEAP_ZERO_MEMORY, block, size);
			if(r == null)
				throw new OutOfMemoryException();
			return r;
		}

		public int SizeOf(void* block)
		{
			// HeapSize reports failure as an all-ones size, which reads as -1 in an int.
			int r = Win32.HeapSize(heap, 0, block);
			if(r == -1)
				throw new InvalidOperationException();
			return r;
		}

		public static int SizeOf(int heap, void* block)
		{
			int r = Win32.HeapSize(heap, 0, block);
			if(r == -1)
				throw new InvalidOperationException();
			return r;
		}
	} // Memory
	#endregion

	#region HWND
	// provides more OOP interface to the window handle and the api functions
	// associated with it. the result of ToString is a hexadecimal notation of
	// the handle's value
	[ComVisible(false)]
	public struct HWND
	{
		private static readonly HWND BROADCAST;
		private static readonly HWND MESSAGE;
		private static readonly HWND DESKTOP;
		private static readonly HWND TOP;
		private static readonly HWND BOTTOM;
		private static readonly HWND TOPMOST;
		private static readonly HWND NOTOPMOST;

		/// <summary>
		/// The handle is kept as a 32-bit int; the implicit conversions both ways let int and HWND
		/// stand in for each other.
		/// </summary>
		private int hwnd;

		public HWND(HWND hwnd)
		{
			this.hwnd = hwnd;
		}

		public HWND(int hwnd)
		{
			this.hwnd = hwnd;
		}

		public HWND(IntPtr hwnd)
		{
			this.hwnd = hwnd.ToInt32();
		}

		public static implicit operator int(HWND hwnd)
		{
			return hwnd.hwnd;
		}

		public static implicit operator HWND(int val)
		{
			return new HWND(val);
		}

		/// <summary>
		/// A handle converts to true when it is not zero, so it can stand beside bools in &amp;&amp;
		/// and ||.
		/// </summary>
		public static implicit operator bool(HWND hwnd)
		{
			return !hwnd.empty;
		}

		public override bool Equals(object obj)
		{
			// obj must be a boxed HWND; any other type fails the cast, and two HWNDs are equal
			// when their values match.
			return hwnd == ((HWND) obj).hwnd;
		}

		public override int GetHashCode()
		{
			return hwnd.GetHashCode();
		}

		public void Clear()
		{
			hwnd = 0;
		}

		public bool empty { get { return hwnd == 0; } }

		public bool IsWindow { get { return Win32.IsWindow(hwnd); } }

		/// <summary>
		/// With true and false defined, an HWND can be used directly in if tests and with
		/// &amp;&amp; and ||, and zero counts as false.
		/// </summary>
		public static bool operator true(HWND hwnd) { return !hwnd.empty; }
		public static bool operator false(HWND hwnd) { return hwnd.empty; }
		public static bool operator!(HWND hwnd) { return hwnd.empty; }

		public int val
		{
			get { return hwnd; }
			set { hwnd = value; }
		}

		public void PostMessage(uint msg) { Win32.PostMessage(hwnd, msg, 0U, 0U); }
		public void PostMessage(uint msg, uint wparam) { Win32.PostMessage(hwnd, msg, wparam, 0U); }
		public void PostMessage(uint msg, int wparam) { Win32.PostMessage(hwnd, msg, wparam, 0U); }
		public void PostMessage(uint msg, uint wparam, uint lparam) { Win32.PostMessage(hwnd, msg, wparam, lparam); }
		public void PostMessage(uint msg, uint wparam, int lparam) { Win32.PostMessage(hwnd, msg, wparam, lparam); }
		public void PostMessage(uint msg, int wparam, uint lparam) { Win32.PostMessage(hwnd, msg, wparam, lparam); }
		public void PostMessage(uint msg, int wparam, int lparam) { Win32.PostMessage(hwnd, msg, wparam, lparam); }

		public int SendMessage(uint msg) { return Win32.SendMessage(hwnd, msg, 0U, 0U); }
		public int SendMessage(uint msg, uint wparam) { return Win32.SendMessage(hwnd, msg, wparam, 0U); }
		public int SendMessage(uint msg, int wparam) { return Win32.SendMessage(hwnd, msg, wparam, 0U); }
		public int SendMessage(uint msg, uint wparam, uint lparam) { return Win32.SendMessage(hwnd, msg, wparam, lparam); }
		public int SendMessage(uint msg, uint wparam, int lparam) { return Win32.SendMessage(hwnd, msg, wparam, lparam); }
		public int SendMessage(uint msg, int wparam, uint lparam) { return Win32.SendMessage(hwnd, msg, wparam, lparam); }
		public int SendMessage(uint msg, int wparam, int lparam) { return Win32.SendMessage(hwnd, msg, wparam, lparam); }

		public override string ToString()
		{
			// Eight lowercase hex digits, e.g. 6699 gives "0x00001a2b".
			return String.Format("0x{0:x8}", hwnd);
		}
	} // struct HWND
	#endregion 

	#region Win32 structures
	[ComVisible(false)]
	public struct RECT
	{
		public int left, top, right, bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}

		/// <summary>
		/// Rectangle edges map straight across; the reverse turns edges back into size, so
		/// RECT(10,20,110,70) becomes a Rectangle at (10,20) sized 100×50.
		/// </summary>
		public static implicit operator RECT(Rectangle rect)
		{
			return new RECT(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		public static implicit operator Rectangle(RECT rect)
		{
			return new Rectangle(rect.left, rect.top, rect.right-rect.left, rect.bottom-rect.top);
		}

		/// <summary>
		/// The absolute value keeps width and height positive even when the edges are swapped,
		/// whereas the Rectangle conversion would then give a negative size.
		/// </summary>
		public int width { get { return System.Math.Abs(right - left); } }
		public int height { get { return System.Math.Abs(bottom - top); } }
	} // RECT

	[ComVisible(false)]
	public struct POINT
	{
		public int x, y;

		public POINT(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public static implicit operator POINT(Point pt)
		{
			return new POINT(pt.X, pt.Y);
		}

		public static implicit operator Point(POINT pt)
		{
			return new Point(pt.x, pt.y);
		}
	} // struct POINT

	[ComVisible(false)]
	public struct SIZE
	{
		public int cx, cy;

		public SIZE(int cx, int cy)
		{
			this.cx = cx;
			this.cy = cy;
		}

		public static implicit operator SIZE(Size size)
		{
			return new SIZE(size.Width, size.Height);
		}

		public static implicit operator Size(SIZE size)
		{
			return new Size(size.cx, size.cy);
		}
	} // SIZE

	[ComVisible(false)]
	public struct MSG
	{
		public int hwnd;
		public int message;
		public int wparam;
		public int lparam;
		public uint time;
		public POINT pt;

		/// <summary>
		/// The ints are widened to IntPtr; time and pt are dropped.
		/// </summary>
		public static implicit operator Message(MSG msg)
		{
			return Message.Create(new IntPtr(msg.hwnd), msg.message, new IntPtr(msg.wparam), new IntPtr(msg.lparam));
		}
	}
	#endregion

	#region SCROLLINFO
	[ComVisible(false)]
	public unsafe struct SCROLLINFO
	{
		/// <summary>
		/// The first field carries the structure's byte size, 28 for seven ints; every constructor
		/// and empty set it, and mask selects which of the other fields count.
		/// </summary>
		int size;
		public int mask;
		public int min, max, page, pos, track_pos;

		public SCROLLINFO(int pos)
		{
			size = sizeof(SCROLLINFO);
			mask = (int) ScrollInfoFlags.SIF_POS;
			min = max = page = track_pos = 0;
			this.pos = pos;
		}

		public SCROLLINFO(int min, int max, int pos, bool disable_no_scroll)
		{
			size = sizeof(SCROLLINFO);
			// The disable flag is added only when requested; otherwise the mask is range plus
			// position.
			mask = (int)(ScrollInfoFlags.SIF_RANGE | ScrollInfoFlags.SIF_POS) | (int)(disable_no_scroll ? ScrollInfoFlags.SIF_DISABLENOSCROLL : 0);
			this.min = min;
			this.max = max;
			this.pos = pos;
			page = track_pos = 0;
		}

		/// <summary>
		/// Asks for page, position, range and track position at once, with all values zero, ready
		/// for a query call to fill in.
		/// </summary>
		public static SCROLLINFO empty
		{
			get
			{
				return new SCROLLINFO
				{
					size = sizeof(SCROLLINFO),
					mask = (int)(ScrollInfoFlags.SIF_PAGE | ScrollInfoFlags.SIF_POS | ScrollInfoFlags.SIF_RANGE | ScrollInfoFlags.SIF_TRACKPOS)
				};
			}
		}
	}
	#endregion

	#region Attributes

	// attribute ForceCompile
	
	[AttributeUsage(AttributeTargets.Class), ComVisible(false)]
	public sealed class ForceCompile : Attribute
	{
		public ForceCompile() {}
	}


	// attribute DontCompile

	[ComVisible(false), AttributeUsage(AttributeTargets.Class)]
	public sealed class DontCompile : Attribute
	{
		public DontCompile() {}
	}

	
	// attribute DontCache

	[ComVisible(false), AttributeUsage(AttributeTargets.Class)]
	public sealed class DontCache : Attribute
	{
		/// <summary>
		/// Read by the Win32MsgDispatcher constructor; a type carrying it is rescanned for every
		/// dispatcher instead of sharing the cached scan.
		/// </summary>
		public DontCache() {}
	}

	#endregion

	#region Win32 Messages

	#region Win32Msg

	[ComVisible(false), AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
	public class Win32Msg : Attribute, ICloneable
	{
		/// <summary>
		/// msg to msg2 is the range handled; the single-message constructor sets both to the same
		/// value.
		/// </summary>
		internal ushort msg;
		internal ushort msg2; // for multiple messages
		/// <summary>
		/// Name of a registered message, resolved to a number when the type is scanned.
		/// </summary>
		internal string registered_msg;

		internal bool static_function;
		/// <summary>
		/// The signature code from parameters_map, read by CompileParameters one character per
		/// argument.
		/// </summary>
		internal string parameters; // can be empty, if constains 'x', exception is thrown
		internal MethodInfo method;

		/// <summary>
		/// When set, the handler runs from PreProcessMessageHandler instead of WndProcHandler.
		/// </summary>
		internal bool ppm = false;

		public Win32Msg(ushort msg) { this.msg = this.msg2 = msg; }
		public Win32Msg(ushort msg_range_start, ushort msg_range_end) { this.msg = msg_range_start; this.msg2 = msg_range_end; }
		public Win32Msg(string msg) { registered_msg = msg; }

		public bool PreProcessMessage { set { ppm = value; } }

		/// <summary>
		/// Shallow copy, used to produce a separate entry for each message number in a range.
		/// </summary>
		public object Clone() { return MemberwiseClone(); }
	}


	// attribute Win32CommandMsg

	[ComVisible(false), AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class Win32CommandMsg : Win32Msg
	{
		public Win32CommandMsg(ushort msg) : base(msg) {}
		public Win32CommandMsg(ushort msg_range_start, ushort msg_range_end) : base(msg_range_start, msg_range_end) {}
	}


	// attribute Win32NotifyMsg

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true), ComVisible(false)]
	public sealed class Win32NotifyMsg : Win32Msg
	{
		public Win32NotifyMsg(ushort msg) : base(msg) {}
		public Win32NotifyMsg(ushort msg_range_start, ushort msg_range_end) : base(msg_range_start, msg_range_end) {}
	}

	#endregion

	#region WMForm

	// a base form class, that uses the dispatcher

	[ComVisible(false)]
	public class WMForm : Form
	{
		/// <summary>
		/// Created in the constructor with this, so a derived form's type is scanned, or found in
		/// the cache, as soon as it is constructed.
		/// </summary>
		private Win32MsgDispatcher w32md = null;

		public WMForm()
		{
			w32md = new Win32MsgDispatcher(this);
		}

		protected override void WndProc(ref Message m)
		{
			// Handlers run before base.WndProc, so default processing still happens after them.
			w32md.WndProcHandler(ref m);
			base.WndProc(ref m);
		}

		public override bool PreProcessMessage(ref Message m)
		{
			w32md.PreProcessMessageHandler(ref m);
			return base.PreProcessMessage(ref m);
		}
	} // class WMForm

	#endregion

	#region Win32MsgDispatcher

	/// <summary>
	/// Routes messages to methods marked with Win32Msg. A type's methods are scanned once per type
	/// and shared through a static cache, unless the type carries DontCache.
	/// </summary>
	[ComVisible(false)]
	public class Win32MsgDispatcher
	{
		private Control window = null;
		private CacheEntry ce = null;

		/// <summary>
		/// Scanned handler entries for one type, sorted by attribute kind; the dispatch methods
		/// shown read only msgs.
		/// </summary>
		private class CacheEntry
		{
			public ArrayList msgs = new ArrayList();
			public ArrayList command_msgs = new ArrayList();
			public ArrayList notify_msgs = new ArrayList();

			public CacheEntry(Type t)
			{
				BindingFlags binding_flags = BindingFlags.NonPublic | BindingFlags.Instance
					| BindingFlags.Static | BindingFlags.Public | BindingFlags.Instance;

				// Both static and instance methods are included, public or not; static handlers
				// are later invoked with a null target.
				MethodInfo[] mis = t.GetMethods(binding_flags);
				foreach(MethodInfo mi in mis)
				{
					object[] attribs = Attribute.GetCustomAttributes(mi);
					foreach(Attribute attrib in attribs)
					{
						if(attrib is Win32Msg)
						{
							Win32Msg msg = attrib as Win32Msg;

							if(msg.registered_msg != null && msg.registered_msg.Length > 0)
							{
								// The registered name becomes a number once and is then cleared,
								// so later code sees it as a plain message; the id is narrowed to
								// ushort.
								msg.msg = (ushort) eldanix.Win32.RegisterWindowMessage(msg.registered_msg);
								msg.msg2 = msg.msg;
								msg.registered_msg = "";
							}

							msg.static_function = mi.IsStatic;
							
							// checking the return value

							if(!mi.ReturnType.Equals(typeof(void)))
								throw new Win32MsgException("Invalid message handler's return type: only void type is supported.");

							// checking the parameters

							string params_ = "";
							// Only parameters with no attributes (no out, optional and similar)
							// pass; a ref parameter's type differs from the plain type and so
							// becomes x.
							foreach(ParameterInfo pi in mi.GetParameters())
							{
								if(pi.Attributes != ParameterAttributes.None)
									throw new Win32MsgException("Unacceptable parameters in method '" + mi.Name + "'.");

								     // Each parameter type becomes one letter: w for WPARAM, l for
								     // LPARAM, m for ushort, h for IntPtr, r for Message and x for
								     // anything else. No key in the map contains x, so such a
								     // handler fails the lookup.
								     if(pi.ParameterType.Equals(typeof(WPARAM)))		params_ += 'w';
								else if(pi.ParameterType.Equals(typeof(LPARAM)))		params_ += 'l';
								else if(pi.ParameterType.Equals(typeof(ushort)))		params_ += 'm';
								else if(pi.ParameterType.Equals(typeof(IntPtr)))		params_ += 'h';
								else if(pi.ParameterType.Equals(typeof(Message)))		params_ += 'r';
								else													params_ += 'x';
							}
							// The letter signature is translated into argument codes. A handler
							// (WPARAM w, ushort a, ushort b) gives "wmm", which maps to "w34": a
							// gets the low half of lparam and b the high half. A signature not in
							// the map returns null and is rejected.
							params_ = parameters_map[params_];
							if(params_ == null)
								throw new Win32MsgException("Unacceptable parameters in method '" + mi.Name + "'.");
							
							msg.parameters = params_;

							msg.method = mi;

							// The entry is cloned for each value Range yields between msg and
							// msg2, and each clone holds a single number, so dispatch only
							// compares msg.
							foreach(int i in new Range((int) msg.msg, (int) msg.msg2))
							{
								msg = (Win32Msg) msg.Clone();
								msg.msg = msg.msg2 = (ushort) i;

							     // The attribute's runtime type decides the list, so a command or
							     // notify attribute never lands in msgs.
							     if(msg is Win32CommandMsg)		command_msgs.Add(msg);
								else if(msg is Win32NotifyMsg)	notify_msgs.Add(msg);
								else							msgs.Add(msg);
							}
						}
					}
				}
			}
		}

		public Win32MsgDispatcher(Control window)
		{
			this.window = window;
			
			Type type = window.GetType();
			// The first dispatcher created fills the static signature map, which every later one
			// reuses.
			FillParametersMap();

			// check if there's 'DontCache' whatsoever

			bool dont_cache = false;

			if(Attribute.GetCustomAttribute(type, typeof(DontCache)) != null)
				dont_cache = true;

			// using cache

			if(!dont_cache)
				ce = cache[type] as CacheEntry;

			// The cache is keyed by the type, not by its name.
			if(ce == null)
			{
				ce = new CacheEntry(type);
				if(!dont_cache)
					cache[type] = ce;
			}
		}

		public void WndProcHandler(ref Message m)
		{
			// Every entry with the same number runs, in scan order. The message id is compared
			// with ushort values, so ids above 0xFFFF never match.
			foreach(Win32Msg msg in ce.msgs)
				if(msg.msg == m.Msg)
					if(!msg.ppm)
						msg.method.Invoke(msg.static_function ? null : window, CompileParameters(msg, ref m));
		}

		public bool PreProcessMessageHandler(ref Message m)
		{
			foreach(Win32Msg msg in ce.msgs)
				if(msg.msg == m.Msg)
					if(msg.ppm)
						msg.method.Invoke(msg.static_function ? null : window, CompileParameters(msg, ref m));
			// The result is always true; WMForm ignores it and returns the base class's answer.
			return true;
		}

		private object[] CompileParameters(Win32Msg msg, ref Message m)
		{
			// A handler with no parameters gets a null argument array, which Invoke accepts for a
			// method that takes none.
			object[] p = msg.parameters.Length != 0 ? new object[msg.parameters.Length] : null;
			WPARAM wparam = new WPARAM(m.WParam);
			LPARAM lparam = new LPARAM(m.LParam);
			foreach(int i in new Range(p))
			{
				switch(msg.parameters[i])
				{
				// Codes 1 to 4 are the 16-bit halves: wparam 0x00020001 gives 1 for code '1' and 2
				// for code '2'.
				case '1':        p[i] = wparam.low;                   break;
				case '2':        p[i] = wparam.high;                   break;  
				case '3':        p[i] = lparam.low;                   break;
				case '4':        p[i] = lparam.high;                   break;  
				case 'w':        p[i] = wparam;                       break;  
				case 'l':        p[i] = lparam;                       break;  
				case 'h':        p[i] = m.HWnd;                       break;  
				case 'm':        p[i] = (ushort) m.Msg;       break;  
				case 'r':        p[i] = m;                            break;
				default:		 throw new Win32MsgException("Internal error");
				}
			}
			return p;
		}

		/// <summary>
		/// Both tables are static and shared by every dispatcher: the map by all types, the cache
		/// keyed by Type.
		/// </summary>
		static StringDictionary parameters_map = new StringDictionary();
		static Hashtable cache = new Hashtable();

		private void FillParametersMap()
		{
			// The map is filled only while it is empty, so later constructors skip this.
			if(parameters_map.Count == 0)
			{
				// Keys are letter signatures and values are codes. A leading h is the window
				// handle and an m right after the start or after h is the message id. An mm pair
				// before l stands for wparam's halves, and an mm pair after w stands for lparam's.
				parameters_map.Add("", "");

				parameters_map.Add("r", "r");
				parameters_map.Add("w", "w");
				parameters_map.Add("wl", "wl");
				parameters_map.Add("wmm", "w34");
				parameters_map.Add("l", "l");
				parameters_map.Add("mml", "12l");
				parameters_map.Add("mmmm", "1234");

				parameters_map.Add("m", "m");
				parameters_map.Add("mwl", "mwl");
				parameters_map.Add("mw", "mw");
				parameters_map.Add("mwmm", "mw34");
				parameters_map.Add("ml", "ml");
				parameters_map.Add("mmml", "m12l");
				parameters_map.Add("mmmmm", "m1234");

				parameters_map.Add("h", "h");
				parameters_map.Add("hwl", "hwl");
				parameters_map.Add("hw", "hw");
				parameters_map.Add("hwmm", "hw34");
				parameters_map.Add("hl", "hl");
				parameters_map.Add("hmml", "h12l");
				parameters_map.Add("hmmmm", "h1234");

				parameters_map.Add("hm", "hm");
				parameters_map.Add("hmwl", "hmwl");
				parameters_map.Add("hmw", "hmw");
				parameters_map.Add("hmwmm", "hmw34");
				parameters_map.Add("hml", "hml");
				parameters_map.Add("hmmml", "hm12l");
				parameters_map.Add("hmmmmm", "hm1234");
			}
		}
	} // class Win32MsgDispatcher
	#endregion	

	#region WPARAM, LPARAM

	[ComVisible(false)]
	public struct WPARAM
	{
		private uint wparam;

		public WPARAM(uint wparam)
		{
			this.wparam = wparam;
		}

		public WPARAM(IntPtr wparam)
		{
			// The IntPtr goes through int, and its bits are kept, so -1 becomes 0xFFFFFFFF.
			this.wparam = (uint) wparam.ToInt32();
		}

		public WPARAM(ushort low, ushort high)
		{
			// low 0x0001 and high 0x0002 give 0x00020001.
			this.wparam = low | ((uint) high << 16);
		}

		public static implicit operator uint(WPARAM wparam)
		{
			return wparam.wparam;
		}

		public uint value
		{
			get { return wparam; }
			set { wparam = value; }
		}

		public ushort low
		{
			get { return (ushort) (wparam & 0xffff); }
			// Each half's setter keeps the other half: setting low to 5 on 0x00020001 gives
			// 0x00020005.
			set { wparam = ((uint) high << 16) | value; }
		}

		public ushort high
		{
			get { return (ushort) (wparam >> 16); }
			set { wparam = low | ((uint) value << 16); }
		}
	} // struct WPARAM


	[ComVisible(false)]
	public struct LPARAM
	{
		private uint lparam;

		public LPARAM(uint lparam)
		{
			this.lparam = lparam;
		}

		public LPARAM(IntPtr lparam)
		{
			this.lparam = (uint) lparam.ToInt32();
		}

		public LPARAM(ushort low, ushort high)
		{
			this.lparam = low | ((uint) high << 16);
		}

		/// <summary>
		/// The bits are reinterpreted, so 0xFFFFFFFF converts to -1, and the IntPtr conversion
		/// keeps that sign.
		/// </summary>
		public static implicit operator int(LPARAM lparam)
		{
			return (int) lparam.lparam;
		}

		public static implicit operator uint(LPARAM lparam)
		{
			return lparam.lparam;
		}

		public static implicit operator IntPtr(LPARAM lparam)
		{
			return new IntPtr((int) lparam);
		}

		/// <summary>
		/// For an lparam that carries a pointer, so that it casts straight to the pointer type,
		/// e.g. (MSG*) lparam.
		/// </summary>
		public static unsafe explicit operator void*(LPARAM lparam)
		{
			return (void*) lparam.lparam;
		}

		public static implicit operator Point(LPARAM lparam)
		{
			// Point's int constructor takes X from the low 16 bits and Y from the high 16 bits as
			// signed values, so 0x00320014 gives (20,50) and a low half of 0xFFFF gives X = -1.
			return new Point((int) lparam.value);
		}

		public uint value
		{
			get { return lparam; }
			set { lparam = value; }
		}

		public ushort low
		{
			get { return (ushort) (lparam & 0xffff); }
			set { lparam = ((uint) high << 16) | value; }
		}

		public ushort high
		{
			get { return (ushort) (lparam >> 16); }
			set { lparam = low | ((uint) value << 16); }
		}

		public IntPtr hwnd
		{
			// The handle is read through the IntPtr conversion and stored back as its 32-bit
			// value.
			get { return (IntPtr) this; }
			set { lparam = (uint) value.ToInt32(); }
		}

		public Point point
		{
			get { return this; }
		}
	} // struct LPARAM

	#endregion

	#region Win32MsgException

	/// <summary>
	/// Thrown while a type is scanned, for handlers with a non-void return or unaccepted
	/// parameters, and by CompileParameters for an unknown code.
	/// </summary>
	[ComVisible(false)]
	public sealed class Win32MsgException : System.Exception
	{
		public Win32MsgException(string msg) : base(msg) {}
	} // exception

	#endregion

	#endregion

} // namespace eldanix
