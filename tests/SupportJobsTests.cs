/*
 * Exercises the Support page's ticket list, new-ticket form and ticket messages through AppShell.
 * The member is logged in there, while a separate ApiService session makes tickets and answers, so
 * the app must fetch what another device changed. Member, NewTicket and Tickets are setup helpers
 * on that second session, and members made by Member log in with the password secret.
 */
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.SupportApiData;
using Calvalin.BelroVex.Common.Enums;
using Xunit;
using static BelroVex.Tests.ApiServiceTests;

namespace BelroVex.Tests
{
	/// <summary>
	/// Ticket list, new ticket and ticket messages on the Support page, through the app in the host
	/// shell; the member's other session (ApiService) makes tickets and answers as a second device.
	/// </summary>
	public class SupportJobsTests
	{
		/// <summary>
		/// This is the placeholder's line while it is hidden. Finding it means the list has
		/// tickets; its absence means the placeholder shows.
		/// </summary>
		private const string NoPlaceholder = "placeHolder TextView \"You have no tickets\" (hidden)";

		/// <summary>A new member with tickets T1..Tn (Tn the newest); its own session is returned.</summary>
		private static ApiService Member(int tickets, out string memberId)
		{
			// Tickets are made in order, so Tn is the newest and comes first in the app's list.
			var api = SignUp(out memberId, out _);
			for (var i = 1; i <= tickets; i++)
				NewTicket(api, "T" + i, "m" + i);
			return api;
		}

		private static void NewTicket(ApiService api, string subject, string text)
		{
			Ok(Wait<ApiResponse>(cb => api.CreateTicket(subject, "Payments", text, cb)));
		}

		private static TicketList Tickets(ApiService api)
		{
			// Fetches only the first page of ten and drops the callback's second argument.
			return Ok(Wait<TicketList>(cb => api.GetTickets(1, 10, true, (list, all) => cb(list))));
		}

		[Fact]
		public void TicketList_ShowsTenMore_EachTimeItsEndIsShown_OnlyWhileConnected()
		{
			Member(24, out var memberId);
			AppShell.LogIn(memberId, "secret");

			// The first ten fill the screen, so the end is shown and the next ten come at once.
			var screen = AppShell.Do("page 5");
			Assert.DoesNotContain("crash", screen);
			// Twenty tickets are loaded, because the first ten already reach the list's end.
			Assert.Contains("listview ListView rows 0-9 of 20", screen);
			Assert.Contains("/T24", screen);
			Assert.Contains(NoPlaceholder, screen);

			// With the network off, scrolling to the end loads nothing more, so the count stays at
			// 20.
			Assert.Contains("rows 10-19 of 20", AppShell.Do("net off", "scroll listview"));
			// Going back online loads the last four without another scroll.
			Assert.Contains("rows 10-19 of 24", AppShell.Do("net on"));
			screen = AppShell.Do("scroll listview");
			Assert.Contains("rows 14-23 of 24", screen);
			// T1, the oldest, comes last. The newline keeps T10 to T19 from matching.
			Assert.Contains("/T1\n", screen);
		}

		[Fact]
		public void TicketList_WithNoTickets_ShowsThePlaceholder_AndReloadFetchesAgain()
		{
			var api = Member(0, out var memberId);
			AppShell.LogIn(memberId, "secret");

			var screen = AppShell.Do("page 5");
			Assert.Contains("frame_layout RelativeLayout (hidden)", screen);
			// With no tickets, the placeholder is visible.
			Assert.DoesNotContain(NoPlaceholder, screen);

			NewTicket(api, "Elsewhere", "made on another device");
			// Reload fetches the ticket that the API session made after the page was shown.
			screen = AppShell.Do("menu actionReload");
			Assert.Contains("/Elsewhere", screen);
			Assert.Contains(NoPlaceholder, screen);
		}

		[Fact]
		public void NewTicket_RefusesAnEmptyTitleOrMessage_ThenCreatesIt_AndTheListShowsIt()
		{
			AppShell.LogIn(out _);
			AppShell.Do("page 5", "menu actionNewTicket");

			Assert.Contains("toast: Enter the title.", AppShell.Do("click actionButton"));
			Assert.Contains("toast: Enter the message.", AppShell.Do("type ticketTitle Card", "click actionButton"));
			// The department list opens, and item 1 picks Payments.
			Assert.Contains("#3 Technical support", AppShell.Do("click departmentEditText"));
			Assert.Contains("departmentEditText EditText \"Payments\"", AppShell.Do("item listview 1"));

			var screen = AppShell.Do("type ticketMessage It failed", "click actionButton");
			Assert.Contains("== MainNavigationActivity", screen);
			Assert.Contains("toast: New ticket is created", screen);
			Assert.Contains("/Card", screen);
			Assert.Contains(NoPlaceholder, screen);
			// The new ticket is first in the app's cached tickets and keeps the picked department.
			Assert.Equal("Payments", AppShell.Session().GetCachedTickets()[0].Department);
		}

		[Fact]
		public void TicketMessages_OldestFirst_AnswerRefreshDetails_AndCloseLocksTheTicket()
		{
			var api = Member(0, out var memberId);
			NewTicket(api, "Card", "first");
			var ticket = Tickets(api).Messages[0];
			Ok(Wait<ApiResponse>(cb => api.SendAnswer(ticket.Id, "second", cb)));
			AppShell.LogIn(memberId, "secret");

			var screen = AppShell.Do("page 5", "item listview 0");
			Assert.Contains("== TicketMessagesActivity: " + ticket.Id + "/Card", screen);
			// Messages are listed oldest first.
			Assert.Matches(@"#0 User \| first\s+#1 User \| second", screen);
			Assert.Contains("toast: The message cannot be empty.", AppShell.Do("click SendButton_"));
			Assert.Contains("#2 User | third", AppShell.Do("type MessageText_ third", "click SendButton_"));
			Ok(Wait<ApiResponse>(cb => api.SendAnswer(ticket.Id, "fourth", cb)));
			// The answer sent from the API session appears only after RefreshButton_.
			Assert.Contains("#3 User | fourth", AppShell.Do("menu RefreshButton_"));

			screen = AppShell.Do("item MessageListView 0");
			Assert.Contains("== MessageDetailsActivity", screen);
			Assert.Matches("SubjectText_ TextView \"Card\"\\s+SenderText_ TextView \"Payments\"\\s+StatusText_ TextView \"Opened\"\\s+MessageTextDetails_ TextView \"first\"", screen);

			screen = AppShell.Do("back", "menu CloseTicketButton_");
			Assert.Contains("toast: The ticket was closed.", screen);
			Assert.Contains("SendButton_ Button \"Send\" (disabled)", screen);
			Assert.DoesNotContain("CloseTicketButton_", screen);
			api.NeedUploadTickets = true;
			Assert.Equal(TicketStatus.Closed, Tickets(api).Messages[0].Status);

			// The list's ticket is closed: opened again from it, the input is locked.
			screen = AppShell.Do("back", "item listview 0");
			// Reopened from the list, a closed ticket disables the message field, shows the closed
			// hint and offers no close button.
			Assert.Contains("MessageText_ EditText \"\" hint \"The ticket is closed.\" (disabled)", screen);
			Assert.DoesNotContain("CloseTicketButton_", screen);
		}
	}
}
