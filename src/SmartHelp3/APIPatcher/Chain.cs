using System;
using System.Runtime.InteropServices;

namespace SmartHelp3.APIPatcher
{
	/// <summary>
	/// A handler of a hooked or patched native function. It reads the call's arguments from the
	/// ring, may pass the call on with ring.CallNext() and returns the function's result.
	/// </summary>
	public delegate int PatchFunction(Ring ring);

	/// <summary>
	/// The native arguments of one call (32-bit values, as the add-in runs in a 32-bit process)
	/// and its place in the chain of handlers.
	/// </summary>
	public sealed class Ring
	{
		readonly Chain chain;
		readonly PatchFunction[] handlers;
		readonly int[] arguments;
		int position = -1;

		internal Ring(Chain chain, PatchFunction[] handlers, int[] arguments)
		{
			this.chain = chain;
			this.handlers = handlers;
			this.arguments = arguments;
		}

		public int this[int index] { get { return arguments[index]; } }

		/// <summary>
		/// Calls the next handler of the chain with the same arguments, or the original function
		/// after the last handler, and returns its result. A chain with no original function
		/// (a hook procedure) returns 0 there.
		/// </summary>
		public int CallNext()
		{
			int current = position;
			try
			{
				position++;
				if (position < handlers.Length)
					return handlers[position](this);
				return chain.CallOriginal(arguments);
			}
			finally
			{
				position = current;
			}
		}
	}

	/// <summary>
	/// A native-callable stdcall entry taking argument_count 32-bit arguments, e.g. a hook
	/// procedure for SetWindowsHookEx or the replacement of a patched import. Each call builds a
	/// Ring and runs the handlers, the newest first, then the original function, if any.
	/// </summary>
	public sealed class Chain
	{
		[UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int Native2(int a0, int a1);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int Native3(int a0, int a1, int a2);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int Native6(int a0, int a1, int a2, int a3, int a4, int a5);

		// Replaced, never changed in place, so a call in progress keeps the handlers it started
		// with.
		volatile PatchFunction[] handlers = new PatchFunction[0];
		// Kept here so the collector does not free the entry while native code holds its pointer.
		Delegate entry;
		readonly Delegate original;
		readonly IntPtr hook_fn;
		internal readonly int original_address;

		public Chain(PatchFunction fn, int argument_count) : this(argument_count, 0)
		{
			Add(fn);
		}

		internal Chain(int argument_count, int original_address)
		{
			switch (argument_count)
			{
			case 2:
				entry = new Native2(Entry2);
				break;
			case 3:
				entry = new Native3(Entry3);
				break;
			case 6:
				entry = new Native6(Entry6);
				break;
			default:
				throw new ArgumentOutOfRangeException("argument_count", argument_count, "Chains of 2, 3 or 6 arguments are supported.");
			}
			this.original_address = original_address;
			if (original_address != 0)
				original = Marshal.GetDelegateForFunctionPointer(new IntPtr(original_address), entry.GetType());
			hook_fn = Marshal.GetFunctionPointerForDelegate(entry);
		}

		/// <summary>
		/// The address native code calls, e.g. the hook procedure for SetWindowsHookEx.
		/// </summary>
		public IntPtr HookFn { get { return hook_fn; } }

		/// <summary>
		/// Releases the native entry; it must no longer be called (unhook first).
		/// </summary>
		public void Dismantle()
		{
			lock (this)
				handlers = new PatchFunction[0];
			entry = null;
		}

		internal int Count { get { return handlers.Length; } }

		internal void Add(PatchFunction fn)
		{
			lock (this)
			{
				PatchFunction[] added = new PatchFunction[handlers.Length + 1];
				added[0] = fn;
				handlers.CopyTo(added, 1);
				handlers = added;
			}
		}

		/// <summary>
		/// Removes the handlers equal to fn (the same method of the same object).
		/// </summary>
		internal void Remove(PatchFunction fn)
		{
			lock (this)
			{
				System.Collections.ArrayList left = new System.Collections.ArrayList(handlers);
				while (left.Contains(fn))
					left.Remove(fn);
				handlers = (PatchFunction[]) left.ToArray(typeof(PatchFunction));
			}
		}

		int Entry2(int a0, int a1) { return new Ring(this, handlers, new int[] { a0, a1 }).CallNext(); }
		int Entry3(int a0, int a1, int a2) { return new Ring(this, handlers, new int[] { a0, a1, a2 }).CallNext(); }
		int Entry6(int a0, int a1, int a2, int a3, int a4, int a5) { return new Ring(this, handlers, new int[] { a0, a1, a2, a3, a4, a5 }).CallNext(); }

		internal int CallOriginal(int[] a)
		{
			if (original == null)
				return 0;
			switch (a.Length)
			{
			case 2:
				return ((Native2) original)(a[0], a[1]);
			case 3:
				return ((Native3) original)(a[0], a[1], a[2]);
			default:
				return ((Native6) original)(a[0], a[1], a[2], a[3], a[4], a[5]);
			}
		}
	}
}
