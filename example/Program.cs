// The start: does the host's part (creates the application, then taps the launcher icon) and hands
// stdin to the host shell of the Android stand-in.
using System;
using Android.App;
using Android.Runtime;
using BelroVex.UI;

internal static class Program
{
	private static int Main()
	{
		new PMApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
		HostShell.Launch(typeof(PMApplication).Assembly);
		return HostShell.Run(Console.In, Console.Out);
	}
}
