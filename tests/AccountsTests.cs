/*
 * xUnit tests that drive the real forms: FormDriver helpers open modal dialogs, press buttons and
 * menu items, read private controls by field name, and answer message boxes, returning the text
 * shown or null when none appeared. Other tests call the account collection directly to pin down
 * the name check and the loading of the accounts file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DalleRel;
using Xunit;
using static NorveNix.Tests.FormDriver;

namespace NorveNix.Tests
{
	public class AccountsTests : IDisposable
	{
		/// <summary>
		/// Deleting the accounts file before and after each test makes MainForm start with no
		/// accounts, so the dialog opens in Add.
		/// </summary>
		public AccountsTests()
		{
			File.Delete(AccountsFile);
		}

		public void Dispose()
		{
			File.Delete(AccountsFile);
		}

		private static void Fill(AccountsForm dialog, string name, string server, string port)
		{
			Field<TextBox>(dialog, "editName").Text = name;
			Field<TextBox>(dialog, "editUsername").Text = "user";
			Field<TextBox>(dialog, "editPassword").Text = "secret";
			Field<TextBox>(dialog, "editServer").Text = server;
			Field<TextBox>(dialog, "editPort").Text = port;
		}

		/// <summary>
		/// Returns the text of any message box the click shows, or null when the save went through.
		/// </summary>
		private static string PressOk(AccountsForm dialog)
		{
			return AnswerMessageBox(() => Field<Button>(dialog, "btnOk").PerformClick(), "OK");
		}

		[Fact]
		public void AccountsAddedEditedAndDeletedInTheDialogAreSavedAndLoadBack()
		{
			MainForm main = new MainForm();
			main.Show();
			WhileModal<AccountsForm>(() => Click(main, "Accounts"), dialog =>
			{
				// With no account yet the dialog starts in Add.
				Assert.True(Field<Panel>(dialog, "panelAccount").Enabled);
				// Interval is not filled here: Add has already set it to 5.
				Fill(dialog, "one", "127.0.0.1", "9");
				Assert.Null(PressOk(dialog));
				Field<Button>(dialog, "btnAdd").PerformClick();
				Fill(dialog, "two", "localhost", "19");
				Assert.Null(PressOk(dialog));
				Field<Button>(dialog, "btnAdd").PerformClick();
				Fill(dialog, "three", "127.0.0.1", "9");
				Assert.Null(PressOk(dialog));

				ListBox list = Field<ListBox>(dialog, "listAccounts");
				// Index 1 is "two"; after the edit it must still be in that place, as the load
				// below checks.
				list.SelectedIndex = 1;
				Field<Button>(dialog, "btnEdit").PerformClick();
				Assert.Equal("localhost", Field<TextBox>(dialog, "editServer").Text);
				Assert.Equal("19", Field<TextBox>(dialog, "editPort").Text);
				Field<TextBox>(dialog, "editInterval").Text = "7";
				Assert.Null(PressOk(dialog));

				// Deleting "one" leaves "two" and "three" at indexes 0 and 1.
				list.SelectedIndex = 0;
				Assert.Equal("Delete account 'one'?",
					AnswerMessageBox(() => Field<Button>(dialog, "btnDelete").PerformClick(), "Yes"));
				Assert.True(dialog.m_bItemsChanged);
				// Closing the dialog saves, and that file is what the fresh collection below
				// loads.
				dialog.Close();
			});

			Assert.Equal(2, main.m_AccountManager.Count);
			AccountCollection loaded = new AccountCollection();
			Assert.True(loaded.LoadData());
			Assert.Equal(2, loaded.Count);
			Assert.Equal("two", loaded[0].AccountName);
			Assert.Equal("localhost", loaded[0].ServerName);
			Assert.Equal(19, loaded[0].ServerPort);
			Assert.Equal(7, loaded[0].Interval);
			Assert.Equal("three", loaded[1].AccountName);
			Exit(main);
		}

		[Fact]
		public void TheDialogRefusesEmptyFieldsBadNumbersAndDuplicateNames()
		{
			MainForm main = new MainForm();
			main.Show();
			WhileModal<AccountsForm>(() => Click(main, "Accounts"), dialog =>
			{
				// A failed OK leaves the form in Add with its fields, so each Fill only changes
				// what the next check needs.
				Fill(dialog, "one", "", "9");
				Assert.Equal("Fields cannot be empty", PressOk(dialog));
				Fill(dialog, "one", "127.0.0.1", "x9");
				Assert.Equal("Port and Interval values must be numeric", PressOk(dialog));
				Fill(dialog, "one", "127.0.0.1", "9");
				Assert.Null(PressOk(dialog));
				Field<Button>(dialog, "btnAdd").PerformClick();
				// Same name with another server is refused, so the first account is left as it
				// was.
				Fill(dialog, "one", "localhost", "9");
				Assert.Equal("Use unique account name", PressOk(dialog));
				dialog.Close();
			});
			Assert.Single(main.m_AccountManager);
			Assert.Equal("127.0.0.1", main.m_AccountManager[0].ServerName);
			Exit(main);
		}

		[Fact]
		public void AboutShowsTheProgramUnregistered()
		{
			MainForm main = new MainForm();
			main.Show();
			WhileModal<AboutForm>(() => Click(main, "About"), about =>
			{
				Assert.Equal("This program is not registered", Field<Label>(about, "labelRegName").Text);
				Assert.False(Field<Label>(about, "labelRegCode").Visible);
				Assert.NotNull(Field<PictureBox>(about, "pictureBox1").Image);
				about.Close();
			});
			Exit(main);
		}

		[Fact]
		public void IsNameUniqueSkipsOnlyTheGivenPosition()
		{
			AccountCollection accounts = new AccountCollection();
			AccountCollection.AccountData one = new AccountCollection.AccountData();
			one.AccountName = "one";
			AccountCollection.AccountData two = new AccountCollection.AccountData();
			two.AccountName = "two";
			accounts.Add(one);
			accounts.Add(two);
			// The name check is case-sensitive, and the second argument skips only that index.
			Assert.False(accounts.IsNameUnique("two"));
			Assert.True(accounts.IsNameUnique("Two"));
			Assert.True(accounts.IsNameUnique("two", 1));
			Assert.False(accounts.IsNameUnique("two", 0));
		}

		[Fact]
		public void LoadDataWithNoFileGivesFalseAndAnEmptyList()
		{
			AccountCollection accounts = new AccountCollection();
			accounts.Add(new AccountCollection.AccountData());
			// With no file it returns false and the entry added beforehand is gone, so loading
			// clears the collection first.
			Assert.False(accounts.LoadData());
			Assert.Empty(accounts);
		}

		[Fact]
		public void LoadDataStopsAtAPortThatIsNotANumber()
		{
			File.WriteAllText(AccountsFile, "<Accounts><Account AccountName=\"a\" Port=\"110\" /><Account AccountName=\"b\" Port=\"pop\" /></Accounts>");
			AccountCollection accounts = new AccountCollection();
			// The first account is kept before the bad port throws; its TimeToCheck of 1 means the
			// first timer tick after loading counts it to 0 and checks it.
			Assert.Throws<FormatException>(() => accounts.LoadData());
			Assert.Single(accounts);
			Assert.Equal(1, accounts[0].TimeToCheck);
		}
	}
}
