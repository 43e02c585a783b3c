// Stands in for the wallet's web service and its error-report service: starts Server on
// 127.0.0.1 at the port given as the first argument (default 8080) and runs until killed.
using System;
using System.Threading;

namespace WalletServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			new Server().Start(port);
			Console.WriteLine("listening http://127.0.0.1:{0}/", port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
