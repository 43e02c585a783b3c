/*
 * Starts the app shell and expects the login screen with its captcha image shown and the progress
 * bar hidden.
 */
using Xunit;

namespace BelroVex.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartCommand_ShowsTheLoginScreen_WithItsCaptchaLoaded()
		{
			var screen = AppShell.Start();

			Assert.Contains("== LoginActivity", screen);
			Assert.Contains("imageView1 ImageView\n", screen);
			Assert.Contains("progressBar ProgressBar (hidden)", screen);
		}
	}
}
