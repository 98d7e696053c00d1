/*
 * Drives the mail client end to end against a local scripted POP3 server. Each form test writes an
 * accounts file, opens MainForm and pumps it until the list, preview or status label reaches the
 * expected state, then exits. xUnit builds a fresh instance for every test, so each test gets its
 * own server with the same two seeded messages, and disposal deletes the accounts file. The later
 * tests call Engine and Parser directly, without the form, to pin down protocol states, error
 * handling and header and list parsing.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using DalleRel;
using POP3;
using Xunit;
using static NorveNix.Tests.FormDriver;

namespace NorveNix.Tests
{
	public class MailTests : IDisposable
	{
		private readonly Pop3TestServer m_Server = new Pop3TestServer();
		/// <summary>
		/// Kept as a field because tests compare its exact length with the listed size and feed it
		/// to the parser. Its 20 body lines let the preview test tell the quick preview from the
		/// server preview.
		/// </summary>
		private readonly string m_Ann = Pop3TestServer.Message("\"Ann\" <ann@example.org>", "Hello", "Tue, 05 Mar 2024 09:07:00 +0000", 20);

		public MailTests()
		{
			m_Server.Add("uid-ann", m_Ann);
			m_Server.Add("uid-bob", Pop3TestServer.Message("<bob@example.org>", "Second", "Wed, 06 Mar 2024 14:30:00 +0000", 2));
		}

		public void Dispose()
		{
			m_Server.Dispose();
			File.Delete(AccountsFile);
		}

		/// <summary>
		/// The accounts file is written before MainForm is constructed. With no arguments the root
		/// element is empty, which the threading test uses to get a form with no accounts.
		/// </summary>
		private MainForm Start(params string[] accounts)
		{
			File.WriteAllText(AccountsFile, "<Accounts>" + string.Join("", accounts) + "</Accounts>");
			MainForm main = new MainForm();
			main.Show();
			return main;
		}

		private string Account(string name, string username, string password, bool enabled = true)
		{
			// Every account points at the test server with Interval 1. Enabled comes from
			// bool.ToString, so it reads True or False. Values are inserted without XML escaping,
			// so names and passwords must not contain quotes or ampersands.
			return "<Account AccountName=\"" + name + "\" Username=\"" + username + "\" Password=\"" + password
				+ "\" Server=\"127.0.0.1\" Port=\"" + m_Server.Port + "\" Interval=\"1\" Enabled=\"" + enabled + "\" />";
		}

		private MainForm StartWithTwoMessages(out MessageListBox list)
		{
			MainForm main = Start(Account("good", "tester", m_Server.Password));
			MessageListBox shown = Field<MessageListBox>(main, "listMessages");
			// The test does nothing to start a check, so both seeded messages appearing within the
			// limit shows that a check ran on its own once the form was shown.
			Assert.True(PumpUntil(() => shown.Items.Count == 2, 10000), "the check listed no messages");
			list = shown;
			return main;
		}

		[Fact]
		public void ChecksListNewMessagesAndALaterCheckTurnsThemOld()
		{
			MessageListBox list;
			MainForm main = StartWithTwoMessages(out list);
			MessageCollection.MessageData ann = list.Items[0];
			// A quoted display name is shown without quotes or address, and the subject keeps the
			// space after its colon. The date becomes hour:minute without zero padding, followed
			// by month/day/two-digit year.
			Assert.Equal("Ann", ann.From);
			Assert.Equal("9:7 03/05/24", ann.Date);
			Assert.Equal(" Hello", ann.Subject);
			Assert.Equal(m_Ann.Length, ann.MessageSize);
			Assert.Equal("uid-ann", ann.MessageUIDL);
			Assert.True(ann.FlagNew);
			// A bracket-only address is shown without its brackets.
			Assert.Equal("bob@example.org", list.Items[1].From);

			// Each session copies the mailbox at logon, so only a later check can see this third
			// message. The test sets TimeToCheck to 1 to bring that check forward.
			m_Server.Add("uid-carol", Pop3TestServer.Message("carol@example.org", "Third", "Thu, 07 Mar 2024 08:00:00 +0000", 1));
			main.m_AccountManager[0].TimeToCheck = 1;
			Assert.True(PumpUntil(() => list.Items.Count == 3, 10000), "the new message was not listed");
			// After the later check the two earlier messages are no longer flagged new. The third,
			// a bare address, is flagged new and keeps its leading space in From.
			Assert.False(list.Items[0].FlagNew);
			Assert.False(list.Items[1].FlagNew);
			Assert.Equal(" carol@example.org", list.Items[2].From);
			Assert.True(list.Items[2].FlagNew);
			Exit(main, "Exit");
		}

		[Fact]
		public void ATapShowsTheQuickPreviewAndServerPreviewShowsMore()
		{
			MessageListBox list;
			MainForm main = StartWithTwoMessages(out list);
			TextBox preview = Field<TextBox>(main, "textPreview");
			Tap(list, 120, 20);
			Assert.Equal(0, list.SelectedIndex);
			Assert.StartsWith("From: \"Ann\"", preview.Text);
			Assert.Contains("Body line 5", preview.Text);
			Assert.DoesNotContain("Body line 6", preview.Text);

			// The server preview shows more of the body than the quick preview, down to the last
			// line, 20.
			Click(main, "Server preview");
			Assert.True(PumpUntil(() => preview.Text.Contains("Body line 20"), 10000), "no server preview");
			Assert.StartsWith("From: \"Ann\"", preview.Text);

			// A preview that fails after connecting still closes its connection.
			main.m_AccountManager[0].Password = "wrong";
			Click(main, "Server preview");
			Label status = Field<Label>(main, "labelStatus");
			// The password is changed only in memory after the first check, so the next server
			// preview is refused at PASS. The status label then names the account together with
			// the logon error.
			Assert.True(PumpUntil(() => status.Text == "good: Logon failed, could not identify user", 10000), status.Text);
			Assert.True(PumpUntil(() => m_Server.Sessions == 0, 3000), "the failed preview left its connection open");
			Exit(main);
		}

		[Fact]
		public void DeleteMarkedRemovesTheMarkedMessageFromServerAndList()
		{
			MessageListBox list;
			MainForm main = StartWithTwoMessages(out list);
			// A tap on the icon marks the message.
			Tap(list, 10, 5);
			// Marking sets FlagDelete without selecting the row, so SelectedIndex stays at -1.
			Assert.True(list.Items[0].FlagDelete);
			Assert.Equal(-1, list.SelectedIndex);

			Click(main, "Delete marked");
			Assert.True(PumpUntil(() => list.Items.Count == 1, 10000), "the message stayed in the list");
			// The marked message was first in the server's listing, so it is deleted as DELE 1.
			// Count drops to one only because the session ended with QUIT, which is when the
			// server commits deletions.
			Assert.True(m_Server.Received("DELE 1"));
			Assert.Equal(1, m_Server.Count);
			Assert.Equal("bob@example.org", list.Items[0].From);
			Exit(main, "Exit");
		}

		[Fact]
		public void DeletingAnAccountRemovesItsMessagesFromTheList()
		{
			MessageListBox list;
			MainForm main = StartWithTwoMessages(out list);
			// The Accounts dialog is modal, so its steps run inside WhileModal. The delete asks
			// for confirmation, which is answered Yes, and the list must be empty once the dialog
			// closes, without another check.
			WhileModal<AccountsForm>(() => Click(main, "Accounts"), dialog =>
			{
				Field<ListBox>(dialog, "listAccounts").SelectedIndex = 0;
				AnswerMessageBox(() => Field<Button>(dialog, "btnDelete").PerformClick(), "Yes");
				dialog.Close();
			});
			Assert.Empty(list.Items);
			Exit(main);
		}

		[Fact]
		public void AWrongPasswordFailsTheCheckAndFreesTheAccountAndADisabledAccountIsNotChecked()
		{
			// The first account's password is refused and the second account is disabled. The
			// failed check must leave no open session and neither account in progress. The server
			// never receiving USER offuser shows the disabled account was never contacted.
			MainForm main = Start(Account("bad", "tester", "wrong"), Account("off", "offuser", m_Server.Password, false));
			Label status = Field<Label>(main, "labelStatus");
			Assert.True(PumpUntil(() => status.Text == "bad: Logon failed, could not identify user", 10000), status.Text);
			Assert.True(PumpUntil(() => m_Server.Sessions == 0, 3000), "the failed check left its connection open");
			Assert.False(main.m_AccountManager[0].AccessInProgress);
			Assert.False(main.m_AccountManager[1].AccessInProgress);
			Assert.False(m_Server.Received("USER offuser"));
			Assert.Empty(Field<MessageListBox>(main, "listMessages").Items);
			Exit(main);
		}

		[Fact]
		public void ReportsFromSeveralThreadsAtOnceAllRunOnTheWindowsThread()
		{
			MainForm main = Start();
			// The form's private invoker is called from eight plain threads, a thousand times
			// each.
			Invoker.ControlInvoker invoker = Field<Invoker.ControlInvoker>(main, "m_Invoker");
			int iRun = 0, iFailed = 0, iThreadsDone = 0;
			for (int t = 0; t < 8; t++)
			{
				new System.Threading.Thread(() =>
				{
					for (int i = 0; i < 1000; i++)
					{
						// iRun++ is not atomic, so the final count of 8000 holds only if every
						// delegate runs one at a time on the window thread. Any exception from
						// Invoke is counted as a failure.
						try { invoker.Invoke(o => iRun++); }
						catch (Exception) { System.Threading.Interlocked.Increment(ref iFailed); }
					}
					System.Threading.Interlocked.Increment(ref iThreadsDone);
				}).Start();
			}
			Assert.True(PumpUntil(() => iThreadsDone == 8, 60000), "the reports did not all come through");
			Assert.Equal(0, iFailed);
			Assert.Equal(8000, iRun);
			Exit(main);
		}

		/// <summary>
		/// Builds an Engine for the single test-server account without any form, for tests that
		/// drive the protocol step by step.
		/// </summary>
		private Engine NewEngine()
		{
			Engine engine = new Engine();
			AccountCollection.AccountData account = new AccountCollection.AccountData();
			account.ServerName = "127.0.0.1";
			account.ServerPort = m_Server.Port;
			account.Username = "tester";
			account.Password = m_Server.Password;
			engine.ServerData = account;
			return engine;
		}

		[Fact]
		public void EngineStatNoopAndRsetAnswerOnlyInATransaction()
		{
			Engine engine = NewEngine();
			// STAT, NOOP and RSET are refused both before Connect and after Connect but before
			// Logon. Only the logged-on state gets a server answer.
			Assert.Equal("Connection state not = TRANSACTION", engine.STAT());
			engine.Connect();
			Assert.Equal("Connection state not = TRANSACTION", engine.NOOP());
			Assert.Equal("Connection state not = TRANSACTION", engine.RSET());
			engine.Logon();
			engine.ListMessagesOnServer();
			Assert.Equal(2, engine.MessageCount);
			// Deleting by UIDL marks the message, so STAT counts one. RSET clears the mark and
			// STAT counts two again. Because the QUIT then commits nothing, the server still holds
			// both messages after Disconnect.
			Assert.True(engine.DeleteMessage("uid-ann"));
			Assert.StartsWith("+OK 1 ", engine.STAT());
			Assert.Equal("+OK reset", engine.RSET());
			Assert.StartsWith("+OK 2 ", engine.STAT());
			Assert.Equal("+OK", engine.NOOP());
			engine.Disconnect();
			Assert.Equal(2, m_Server.Count);
		}

		[Fact]
		public void AConnectionTheServerClosesFailsAsAPop3ErrorAndDisconnectStillClosesIt()
		{
			// The server drops the connection without a reply when it reads DELE 1, so deleting
			// the first message fails mid-command.
			m_Server.HangUpAt = "DELE 1";
			Engine engine = NewEngine();
			engine.Connect();
			engine.Logon();
			engine.ListMessagesOnServer();
			Pop3Exception failure = Assert.Throws<Pop3Exception>(() => engine.DeleteMessage("uid-ann"));
			Assert.Equal("Connection closed by server", failure.ErrorMessage);
			// QUIT cannot go through; Disconnect, which the finalizer calls too, must not throw.
			engine.Disconnect();
			Assert.Equal(Engine.ConnectionState.Disconnected, engine.State);
		}

		[Fact]
		public void ParserReadsFromDateHeaderAndBody()
		{
			Parser parser = new Parser();
			// The input is framed like a server reply, with a status line and a closing dot line.
			// The header keeps its lines without a trailing CRLF, and the body begins with the
			// blank line that separated the two.
			MessageCollection.MessageData message = parser.ParseMessage("+OK\r\n" + m_Ann + "\r\n.\r\n");
			Assert.Equal("Ann", message.From);
			Assert.Equal("9:7 03/05/24", message.Date);
			Assert.Equal(" tester@localhost", message.To);
			Assert.Equal("From: \"Ann\" <ann@example.org>\r\nTo: tester@localhost\r\nSubject: Hello\r\nDate: Tue, 05 Mar 2024 09:07:00 +0000", message.MessageHeader);
			Assert.StartsWith("\r\n\r\nBody line 1\r\n", message.MessageBody);

			// From accepts a lower-case header name and keeps the leading space of a bare address,
			// while a header that is not From gives null. A date with a bad time yields the
			// placeholder 00:00 00.00.00, and a date without a weekday comma comes back as the raw
			// text after the colon.
			Assert.Equal("bob@example.org", parser.ExtractHeaderInfo("From: <bob@example.org>", Parser.HeaderDataType.hdtFrom));
			Assert.Equal(" carol@example.org", parser.ExtractHeaderInfo("from: carol@example.org", Parser.HeaderDataType.hdtFrom));
			Assert.Null(parser.ExtractHeaderInfo("To", Parser.HeaderDataType.hdtFrom));
			Assert.Equal("00:00 00.00.00", parser.ExtractHeaderInfo("Date: Tue, 05 Mar 2024 9x:07", Parser.HeaderDataType.hdtDate));
			Assert.Equal(" 05 Mar 2024", parser.ExtractHeaderInfo("Date: 05 Mar 2024", Parser.HeaderDataType.hdtDate));
		}

		[Fact]
		public void ParserReadsListAndUidlResponses()
		{
			ArrayList ids = new ArrayList { "old" };
			ArrayList sizes = new ArrayList();
			Parser.ParseListMultiple("+OK 2 messages\r\n1 120\r\n3 4500\r\n.\r\n", ids, sizes);
			// ParseListMultiple replaces whatever the lists held, so the earlier entry is gone,
			// and it keeps numbers and sizes as strings.
			Assert.Equal(new ArrayList { "1", "3" }, ids);
			Assert.Equal(new ArrayList { "120", "4500" }, sizes);
			Assert.Equal(4500, Parser.ParseListSingle("+OK 3 4500"));

			ArrayList uidls = new ArrayList { "kept" };
			Parser.ParseUIDLMultiple("+OK\r\n1 uid-a\r\n3 uid-b\r\n.\r\n", uidls);
			// Unlike the list parser, ParseUIDLMultiple appends after existing entries. Both
			// single-line parsers take the value that follows the message number.
			Assert.Equal(new ArrayList { "kept", "uid-a", "uid-b" }, uidls);
			Assert.Equal("uid-b", Parser.ParseUIDLSingle("+OK 3 uid-b"));
		}
	}
}
