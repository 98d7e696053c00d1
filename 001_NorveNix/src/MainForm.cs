using System;
using System.Windows.Forms;

namespace NorveNix
{
	/// <summary>
	/// The program's main window: the message list and the menu that opens the other screens.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		public Register m_Register;
		public DalleRel.AccountCollection m_AccountManager;

		private DalleRel.MessageListBox listMessages;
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
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemMenu = new System.Windows.Forms.MenuItem();
			this.menuItemAccounts = new System.Windows.Forms.MenuItem();
			this.menuItemAbout = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();

			this.mainMenu1.MenuItems.Add(this.menuItemMenu);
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
			this.listMessages.BackColor = System.Drawing.Color.White;
			this.listMessages.Location = new System.Drawing.Point(0, 0);
			this.listMessages.Size = new System.Drawing.Size(240, 150);

			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.listMessages);
			this.Menu = this.mainMenu1;
			this.Text = "PEC";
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
	}
}
