/*
 * Runs the program's main window: it loads the saved accounts, then a one-second timer counts each
 * account down and asks the POP3 manager to check it. The manager reports from its worker threads
 * through ManagerDispatch; each report passes through the control invoker to ManagerNotify on the
 * UI thread, which updates the status line, merges messages into m_Messages and redraws the list.
 * Each account's AccessInProgress flag allows one manager job per account: it is set before every
 * manager call and cleared by a completion, failure or thread-killed report. Closing waits until
 * the manager reports all threads stopped.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using AccountData = DalleRel.AccountCollection.AccountData;

namespace NorveNix
{
	/// <summary>
	/// The program's main window: the message list and the menu that opens the other screens.
	/// It is the client of the POP3 manager: it starts the checks and shows what they report.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		public Register m_Register;
		public DalleRel.AccountCollection m_AccountManager;

		private POP3.Manager m_Manager;
		/// <summary>
		/// Stored messages of all accounts; the message list is a copy of it, so a list index is
		/// also an index here.
		/// </summary>
		private DalleRel.MessageCollection m_Messages;
		private Invoker.ControlInvoker m_Invoker;
		/// <summary>
		/// Set on the first close attempt so later attempts do not call StopAllThreads again.
		/// </summary>
		private bool m_bStopping;
		/// <summary>
		/// Set by the AllThreadsStopped report; only then does Closing let the window close.
		/// </summary>
		private bool m_bThreadsStopped;

		private DalleRel.MessageListBox listMessages;
		private System.Windows.Forms.TextBox textPreview;
		private System.Windows.Forms.Label labelStatus;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Timer timerCheck;
		private System.Windows.Forms.MenuItem menuItemMail;
		private System.Windows.Forms.MenuItem menuItemServerPreview;
		private System.Windows.Forms.MenuItem menuItemDeleteMarked;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItemHoldServerPreview;
		private System.Windows.Forms.MenuItem menuItemHoldDeleteMarked;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemMenu;
		private System.Windows.Forms.MenuItem menuItemAccounts;
		private System.Windows.Forms.MenuItem menuItemAbout;
		private System.Windows.Forms.MenuItem menuItemExit;

		public MainForm()
		{
			//
			// Windows Form Designer support
			//
			InitializeComponent();

			m_Register = new Register();
			m_AccountManager = new DalleRel.AccountCollection();
			m_AccountManager.LoadData();

			m_Messages = new DalleRel.MessageCollection();
			m_Invoker = new Invoker.ControlInvoker(this);
			m_Manager = new POP3.Manager();
			m_Manager.QuickPreviewLines = 5;
			m_Manager.ServerPreviewLines = 50;
			// Subscribed before Load starts the timer, so the handler is in place before the first
			// check is started.
			m_Manager.ManagerDispatch += new POP3.Manager.ManagerEventHandler(this.m_Manager_ManagerDispatch);
			m_bStopping = m_bThreadsStopped = false;
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.listMessages = new DalleRel.MessageListBox();
			this.textPreview = new System.Windows.Forms.TextBox();
			this.labelStatus = new System.Windows.Forms.Label();
			this.imageList1 = new System.Windows.Forms.ImageList();
			this.timerCheck = new System.Windows.Forms.Timer();
			this.menuItemMail = new System.Windows.Forms.MenuItem();
			this.menuItemServerPreview = new System.Windows.Forms.MenuItem();
			this.menuItemDeleteMarked = new System.Windows.Forms.MenuItem();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItemHoldServerPreview = new System.Windows.Forms.MenuItem();
			this.menuItemHoldDeleteMarked = new System.Windows.Forms.MenuItem();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemMenu = new System.Windows.Forms.MenuItem();
			this.menuItemAccounts = new System.Windows.Forms.MenuItem();
			this.menuItemAbout = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();

			this.mainMenu1.MenuItems.Add(this.menuItemMenu);
			this.mainMenu1.MenuItems.Add(this.menuItemMail);
			this.menuItemMenu.MenuItems.Add(this.menuItemAccounts);
			this.menuItemMenu.MenuItems.Add(this.menuItemAbout);
			this.menuItemMenu.MenuItems.Add(this.menuItemExit);
			this.menuItemMenu.Text = "Menu";
			this.menuItemAccounts.Text = "Accounts";
			this.menuItemAccounts.Click += new System.EventHandler(this.menuItemAccounts_Click);
			this.menuItemAbout.Text = "About";
			this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
			this.menuItemExit.Text = "Exit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			this.menuItemMail.MenuItems.Add(this.menuItemServerPreview);
			this.menuItemMail.MenuItems.Add(this.menuItemDeleteMarked);
			this.menuItemMail.Text = "Mail";
			this.menuItemServerPreview.Text = "Server preview";
			this.menuItemServerPreview.Click += new System.EventHandler(this.menuItemServerPreview_Click);
			this.menuItemDeleteMarked.Text = "Delete marked";
			this.menuItemDeleteMarked.Click += new System.EventHandler(this.menuItemDeleteMarked_Click);
			this.contextMenu1.MenuItems.Add(this.menuItemHoldServerPreview);
			this.contextMenu1.MenuItems.Add(this.menuItemHoldDeleteMarked);
			this.menuItemHoldServerPreview.Text = "Server preview";
			this.menuItemHoldServerPreview.Click += new System.EventHandler(this.menuItemServerPreview_Click);
			this.menuItemHoldDeleteMarked.Text = "Delete marked";
			this.menuItemHoldDeleteMarked.Click += new System.EventHandler(this.menuItemDeleteMarked_Click);
			// Blank placeholders: 0 read, 1 read and marked, 2 new, 3 new and marked.
			this.imageList1.ImageSize = new System.Drawing.Size(16, 11);
			this.imageList1.Images.Add(new System.Drawing.Bitmap(16, 11));
			this.imageList1.Images.Add(new System.Drawing.Bitmap(16, 11));
			this.imageList1.Images.Add(new System.Drawing.Bitmap(16, 11));
			this.imageList1.Images.Add(new System.Drawing.Bitmap(16, 11));
			this.listMessages.m_ImageList = this.imageList1;
			this.listMessages.m_TapHoldMenu = this.contextMenu1;
			this.listMessages.MailMsg += new DalleRel.MessageListBox.MailMsgEventHandler(this.listMessages_MailMsg);
			this.listMessages.BackColor = System.Drawing.Color.White;
			this.listMessages.Location = new System.Drawing.Point(0, 0);
			this.listMessages.Size = new System.Drawing.Size(240, 150);
			this.textPreview.Location = new System.Drawing.Point(0, 150);
			this.textPreview.Multiline = true;
			this.textPreview.ReadOnly = true;
			this.textPreview.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textPreview.Size = new System.Drawing.Size(240, 100);
			this.textPreview.Text = "";
			this.labelStatus.Location = new System.Drawing.Point(2, 251);
			this.labelStatus.Size = new System.Drawing.Size(236, 16);
			this.labelStatus.Text = "";
			this.timerCheck.Interval = 1000;
			this.timerCheck.Tick += new System.EventHandler(this.timerCheck_Tick);

			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.textPreview);
			this.Controls.Add(this.listMessages);
			this.Menu = this.mainMenu1;
			this.Text = "PEC";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main()
		{
			Application.Run(new MainForm());
		}

		private void menuItemAccounts_Click(object sender, System.EventArgs e)
		{
			AccountsForm accountsForm = new AccountsForm();
			accountsForm.m_MainForm = this;
			// With no account yet the dialog starts in Add.
			accountsForm.m_bAutoAddItem = (m_AccountManager.Count == 0);
			accountsForm.ShowDialog();
			if (accountsForm.m_bItemsChanged)
			{
				// Messages of deleted accounts leave the list.
				for (int i = m_Messages.Count - 1; i >= 0; i--)
				{
					// Backward loop so Remove(i) shifts only entries already visited; an account
					// ID that no longer resolves means that account was deleted in the dialog.
					if (FindAccount(m_Messages[i].Account.AccountID) == null)
						m_Messages.Remove(i);
				}
				RefreshMessageList();
			}
		}

		private void menuItemAbout_Click(object sender, System.EventArgs e)
		{
			AboutForm aboutForm = new AboutForm(this);
			aboutForm.ShowDialog();
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// Started here, not in the constructor, so that the checks begin on the running window.
			timerCheck.Enabled = true;
		}

		/// <summary>
		/// The window closes only once the manager reports that all its threads have stopped.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (m_bThreadsStopped)
				return;
			// Cancelled on every attempt until the threads report stopped; the AllThreadsStopped
			// report then calls Close again.
			e.Cancel = true;
			if (m_bStopping)
				return;
			m_bStopping = true;
			timerCheck.Enabled = false;
			labelStatus.Text = "Stopping";
			m_Manager.StopAllThreads(m_AccountManager);
		}

		/// <summary>
		/// Counts each free account down to its check; a check starts the count again at the
		/// account's interval.
		/// </summary>
		private void timerCheck_Tick(object sender, System.EventArgs e)
		{
			for (int i = 0; i < m_AccountManager.Count; i++)
			{
				AccountData account = m_AccountManager[i];
				if (account.AccessInProgress)
					continue;
				// The timer fires every 1000 ms, so TimeToCheck counts seconds; busy accounts are
				// skipped and their count pauses.
				account.TimeToCheck--;
				if (account.TimeToCheck <= 0)
				{
					account.AccessInProgress = true;
					// Interval is in minutes: an interval of 5 gives 300 ticks, about five
					// minutes, before the next check. The flag is set first so the next tick
					// cannot start a second check of the same account.
					account.TimeToCheck = account.Interval * 60;
					m_Manager.CheckAccount(account, POP3.Manager.CreateOldMessageUIDLList(account, m_Messages));
				}
			}
		}

		private void menuItemDeleteMarked_Click(object sender, System.EventArgs e)
		{
			for (int i = 0; i < m_AccountManager.Count; i++)
			{
				AccountData account = m_AccountManager[i];
				if (account.AccessInProgress)
					continue;
				// Collects only the UIDLs of this account's messages flagged for deletion; a busy
				// account keeps its marks for a later pick.
				ArrayList marked = new ArrayList();
				for (int l = 0; l < m_Messages.Count; l++)
				{
					if (m_Messages[l].Account.AccountID == account.AccountID && m_Messages[l].FlagDelete)
						marked.Add(m_Messages[l].MessageUIDL);
				}
				if (marked.Count == 0)
					continue;
				account.AccessInProgress = true;
				m_Manager.DeleteAccountMessages(account, POP3.Manager.CreateOldMessageUIDLList(account, m_Messages), marked);
			}
		}

		private void menuItemServerPreview_Click(object sender, System.EventArgs e)
		{
			if (listMessages.SelectedIndex == -1)
				return;
			// Indexing m_Messages by the list selection holds because RefreshMessageList copies it
			// into the list in order.
			DalleRel.MessageCollection.MessageData message = m_Messages[listMessages.SelectedIndex];
			// Found by ID because an edit in the accounts dialog replaces the account object, so
			// the message's own reference may not be the one in the collection; null means the
			// account was deleted.
			AccountData account = FindAccount(message.Account.AccountID);
			if (account == null || account.AccessInProgress)
				return;
			account.AccessInProgress = true;
			m_Manager.ServerMessagePreview(account, message);
		}

		/// <summary>
		/// Quick preview of the stored message that was tapped
		/// </summary>
		private void listMessages_MailMsg(object sender, DalleRel.MessageListBox.MailMsgEventArgs args)
		{
			if (args.SelectedItem == -1)
				return;
			DalleRel.MessageCollection.MessageData message = m_Messages[args.SelectedItem];
			textPreview.Text = message.MessageHeader + message.MessageBody;
		}

		/// <summary>
		/// Raised on the manager's worker threads: the args go on to the UI thread.
		/// </summary>
		private void m_Manager_ManagerDispatch(object sender, POP3.Manager.ManagerEventArgs args)
		{
			m_Invoker.Invoke(new Invoker.MethodCallInvoker(this.ManagerNotify), args);
		}

		private void ManagerNotify(object[] arguments)
		{
			// The args are the single element passed by the Invoke call in
			// m_Manager_ManagerDispatch.
			POP3.Manager.ManagerEventArgs args = (POP3.Manager.ManagerEventArgs)arguments[0];
			switch (args.Type)
			{
				case POP3.Manager.ManagerEventArgs.ArgType.ConnectionStatus:
				case POP3.Manager.ManagerEventArgs.ArgType.ConnectionProgress:
					labelStatus.Text = args.Account.AccountName + ": " + args.Message;
					break;
				case POP3.Manager.ManagerEventArgs.ArgType.MsgListInfo:
					args.Account.MessageCount = args.MessageCount;
					args.Account.NewMessageCount = args.NewMessageCount;
					labelStatus.Text = args.Account.AccountName + ": " + args.MessageCount.ToString() + " messages, " + args.NewMessageCount.ToString() + " new";
					break;
				case POP3.Manager.ManagerEventArgs.ArgType.CheckCompleted:
					// Stored messages that the server no longer lists are gone.
					for (int i = m_Messages.Count - 1; i >= 0; i--)
					{
						// Backward loop so removals do not skip entries; only this account's
						// messages are compared with the UIDLs the server still lists.
						if (m_Messages[i].Account.AccountID == args.Account.AccountID
							&& !args.ReceivedOldMessages.Contains(m_Messages[i].MessageUIDL))
							m_Messages.Remove(i);
					}
					// Runs before the new messages are added, so it only reaches messages already
					// stored.
					POP3.Manager.MarkSingleAccountOld(m_Messages, args.Account);
					for (int i = 0; i < args.NewMessages.Count; i++)
						m_Messages.Add(args.NewMessages[i]);
					// Cleared after the merge, so the timer and menus can use the account again.
					args.Account.AccessInProgress = false;
					RefreshMessageList();
					break;
				case POP3.Manager.ManagerEventArgs.ArgType.CheckFailed:
				case POP3.Manager.ManagerEventArgs.ArgType.DeleteFailed:
				case POP3.Manager.ManagerEventArgs.ArgType.ServerPreviewFailed:
					labelStatus.Text = args.Account.AccountName + ": " + args.Message;
					// Clearing the flag on failure lets the timer retry at the next countdown
					// instead of leaving the account locked.
					args.Account.AccessInProgress = false;
					break;
				case POP3.Manager.ManagerEventArgs.ArgType.ServerPreviewFinished:
					textPreview.Text = args.ServerPreviewMsg.MessageHeader + args.ServerPreviewMsg.MessageBody;
					args.Account.AccessInProgress = false;
					break;
				case POP3.Manager.ManagerEventArgs.ArgType.ThreadKilled:
					args.Account.AccessInProgress = false;
					break;
				case POP3.Manager.ManagerEventArgs.ArgType.AllThreadsStopped:
					m_bThreadsStopped = true;
					// Re-enters MainForm_Closing, which now returns without cancelling.
					Close();
					break;
			}
		}

		/// <summary>
		/// Linear search by ID; returns null when no account has it.
		/// </summary>
		private AccountData FindAccount(int iAccountID)
		{
			for (int i = 0; i < m_AccountManager.Count; i++)
			{
				if (m_AccountManager[i].AccountID == iAccountID)
					return m_AccountManager[i];
			}
			return null;
		}

		private void RefreshMessageList()
		{
			// Copies the whole collection, which keeps list indexes equal to m_Messages indexes.
			listMessages.Items.Copy(m_Messages);
			listMessages.Redraw();
		}
	}
}
