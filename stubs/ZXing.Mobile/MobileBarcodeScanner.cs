// Stand-in for ZXing.Net.Mobile's camera scanner (a device, not rebuilt here): Scan() gives the text
// that the host shell was told the camera sees (`scan TEXT`), else null as a cancelled scan.
using System.Threading.Tasks;
using Android.App;

namespace ZXing.Mobile
{
	public class MobileBarcodeScanner
	{
		public static void Initialize(Application application)
		{
		}

		public Task<Result> Scan()
		{
			var text = HostShell.ScanText;
			HostShell.ScanText = null;
			return Task.FromResult(text == null ? null : new Result(text, null, null, BarcodeFormat.QR_CODE));
		}
	}
}
