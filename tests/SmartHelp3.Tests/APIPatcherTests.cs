using System;
using System.Runtime.InteropServices;
using SmartHelp3.APIPatcher;
using Xunit;

namespace SmartHelp3.Tests
{
	public class APIPatcherTests
	{
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		delegate int HookProc(int code, int wparam, int lparam);

		[Fact]
		public void Chain_NativeEntryHandsTheArgumentsToTheHandlerAndItsResultBack()
		{
			int[] seen = null;
			int next = -1;
			Chain chain = new Chain(delegate(Ring ring)
			{
				seen = new int[] { ring[0], ring[1], ring[2] };
				next = ring.CallNext();     // a hook chain has no original function: 0
				return ring[1] + ring[2];
			}, 3);
			try
			{
				// Mono hands back the entry's own delegate for a pointer it made, so it is called untyped.
				Delegate native = Marshal.GetDelegateForFunctionPointer(chain.HookFn, typeof(HookProc));
				Assert.Equal(12, native.DynamicInvoke(0, 5, 7));
				Assert.Equal(new int[] { 0, 5, 7 }, seen);
				Assert.Equal(0, next);
			}
			finally
			{
				chain.Dismantle();
			}
		}
	}
}
