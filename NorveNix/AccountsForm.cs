/*
 * Lets the user add, edit and delete the mail accounts held by the main window's account
 * collection, which it reaches only through m_MainForm. Load fills listAccounts from the
 * collection in the same order, so a list index is also a collection index for Edit, Delete and
 * the edit branch of OK. Add and Edit put the form into an editing state by enabling panelAccount
 * and disabling panelControls, and OK or Cancel switch it back. Every change goes straight into
 * the collection, and closing the form writes the collection with SaveData.
 */
using System;
using System.Windows.Forms;

namespace NorveNix
{
	public class AccountsForm : System.Windows.Forms.Form
	{

		/// <summary>
		/// Must be set before the form is shown; Load returns early while it is null and leaves the
		/// list empty.
		/// </summary>
		public MainForm m_MainForm;
		/// <summary>
		/// Set by the opener when there is no account yet; Load then opens the Add panel at once.
		/// </summary>
		public bool m_bAutoAddItem;
		/// <summary>
		/// Set by any OK that saves and by a confirmed delete; the opener reads it after ShowDialog
		/// returns to prune its messages.
		/// </summary>
		public bool m_bItemsChanged;

		/// <summary>
		/// Tells OK whether to replace the selected entry or append a new one; Edit sets it, and OK
		/// and Cancel clear it.
		/// </summary>
		bool m_bEdit;
		/// <summary>
		/// Account ID copied from the entry being edited, so the replacement keeps it; in Add mode
		/// OK overwrites it.
		/// </summary>
		int m_iID;

		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Panel panelAccount;
		private System.Windows.Forms.TextBox editServer;
		private System.Windows.Forms.TextBox editPassword;
		private System.Windows.Forms.TextBox editUsername;
		private System.Windows.Forms.TextBox editName;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox editPort;
		private System.Windows.Forms.CheckBox checkEnable;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox editInterval;
		private System.Windows.Forms.Panel panelControls;
		private System.Windows.Forms.ListBox listAccounts;
		private System.Windows.Forms.ToolBar toolBar1;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		private System.Windows.Forms.MainMenu mainMenu1;
	
		public AccountsForm()
		{
			//
			// Windows Form Designer support
			//
			InitializeComponent();

			m_MainForm = null;
			m_bEdit = m_bItemsChanged = false;
			m_bAutoAddItem = false;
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
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnEdit = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.panelAccount = new System.Windows.Forms.Panel();
			this.editInterval = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.checkEnable = new System.Windows.Forms.CheckBox();
			this.editPort = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.editServer = new System.Windows.Forms.TextBox();
			this.editPassword = new System.Windows.Forms.TextBox();
			this.editUsername = new System.Windows.Forms.TextBox();
			this.editName = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.panelControls = new System.Windows.Forms.Panel();
			this.listAccounts = new System.Windows.Forms.ListBox();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();

			this.btnAdd.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
			this.btnAdd.Location = new System.Drawing.Point(164, 3);
			this.btnAdd.Size = new System.Drawing.Size(72, 18);
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.btnEdit.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
			this.btnEdit.Location = new System.Drawing.Point(164, 26);
			this.btnEdit.Size = new System.Drawing.Size(72, 18);
			this.btnEdit.Text = "Edit";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			this.btnDelete.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
			this.btnDelete.Location = new System.Drawing.Point(164, 49);
			this.btnDelete.Size = new System.Drawing.Size(72, 18);
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			this.panelAccount.Controls.Add(this.editInterval);
			this.panelAccount.Controls.Add(this.label1);
			this.panelAccount.Controls.Add(this.checkEnable);
			this.panelAccount.Controls.Add(this.editPort);
			this.panelAccount.Controls.Add(this.label6);
			this.panelAccount.Controls.Add(this.btnCancel);
			this.panelAccount.Controls.Add(this.btnOk);
			this.panelAccount.Controls.Add(this.editServer);
			this.panelAccount.Controls.Add(this.editPassword);
			this.panelAccount.Controls.Add(this.editUsername);
			this.panelAccount.Controls.Add(this.editName);
			this.panelAccount.Controls.Add(this.label5);
			this.panelAccount.Controls.Add(this.label4);
			this.panelAccount.Controls.Add(this.label3);
			this.panelAccount.Controls.Add(this.label2);
			this.panelAccount.Enabled = false;
			this.panelAccount.Location = new System.Drawing.Point(1, 71);
			this.panelAccount.Size = new System.Drawing.Size(240, 198);
			this.editInterval.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
			this.editInterval.Location = new System.Drawing.Point(76, 65);
			this.editInterval.Size = new System.Drawing.Size(40, 20);
			this.editInterval.Text = "5";
			this.label1.Font = new System.Drawing.Font("Arial Narrow", 8.25F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(5, 68);
			this.label1.Size = new System.Drawing.Size(69, 15);
			this.label1.Text = "Interval (min):";
			this.checkEnable.Checked = true;
			this.checkEnable.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkEnable.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkEnable.Location = new System.Drawing.Point(123, 68);
			this.checkEnable.Size = new System.Drawing.Size(100, 16);
			this.checkEnable.Text = "Enable account";
			this.editPort.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
			this.editPort.Location = new System.Drawing.Point(169, 44);
			this.editPort.Size = new System.Drawing.Size(60, 20);
			this.editPort.Text = "";
			this.label6.Font = new System.Drawing.Font("Arial Narrow", 8.25F, System.Drawing.FontStyle.Regular);
			this.label6.Location = new System.Drawing.Point(121, 46);
			this.label6.Size = new System.Drawing.Size(27, 15);
			this.label6.Text = "Port:";
			this.btnCancel.Location = new System.Drawing.Point(169, 92);
			this.btnCancel.Size = new System.Drawing.Size(64, 20);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.btnOk.Location = new System.Drawing.Point(104, 92);
			this.btnOk.Size = new System.Drawing.Size(64, 20);
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.editServer.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
			this.editServer.Location = new System.Drawing.Point(56, 44);
			this.editServer.Size = new System.Drawing.Size(60, 20);
			this.editServer.Text = "";
			this.editPassword.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
			this.editPassword.Location = new System.Drawing.Point(169, 23);
			this.editPassword.PasswordChar = '*';
			this.editPassword.Size = new System.Drawing.Size(60, 20);
			this.editPassword.Text = "";
			this.editUsername.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
			this.editUsername.Location = new System.Drawing.Point(56, 23);
			this.editUsername.Size = new System.Drawing.Size(60, 20);
			this.editUsername.Text = "";
			this.editName.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
			this.editName.Location = new System.Drawing.Point(80, 2);
			this.editName.Size = new System.Drawing.Size(149, 20);
			this.editName.Text = "";
			this.label5.Font = new System.Drawing.Font("Arial Narrow", 8.25F, System.Drawing.FontStyle.Regular);
			this.label5.Location = new System.Drawing.Point(5, 46);
			this.label5.Size = new System.Drawing.Size(39, 15);
			this.label5.Text = "Server:";
			this.label4.Font = new System.Drawing.Font("Arial Narrow", 8.25F, System.Drawing.FontStyle.Regular);
			this.label4.Location = new System.Drawing.Point(119, 25);
			this.label4.Size = new System.Drawing.Size(51, 15);
			this.label4.Text = "Password:";
			this.label3.Font = new System.Drawing.Font("Arial Narrow", 8.25F, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point(5, 25);
			this.label3.Size = new System.Drawing.Size(50, 15);
			this.label3.Text = "Username:";
			this.label2.Font = new System.Drawing.Font("Arial Narrow", 8.25F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(5, 4);
			this.label2.Size = new System.Drawing.Size(74, 15);
			this.label2.Text = "Account name:";
			this.panelControls.Controls.Add(this.listAccounts);
			this.panelControls.Controls.Add(this.btnAdd);
			this.panelControls.Controls.Add(this.btnEdit);
			this.panelControls.Controls.Add(this.btnDelete);
			this.panelControls.Size = new System.Drawing.Size(240, 70);
			this.listAccounts.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.listAccounts.Location = new System.Drawing.Point(2, 2);
			this.listAccounts.Size = new System.Drawing.Size(156, 67);
			 
			this.ClientSize = new System.Drawing.Size(240, 271);
			this.Controls.Add(this.panelControls);
			this.Controls.Add(this.panelAccount);
			this.Controls.Add(this.toolBar1);
			this.MaximizeBox = false;
		 
			this.Menu = this.mainMenu1;
			this.Text = "PEC accounts";
			this.Load += new System.EventHandler(this.AccountsForm_Load);
			this.Closed += new System.EventHandler(this.AccountsForm_Closed);
		}
		#endregion

		private void AccountsForm_Load(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = true;
			if (m_MainForm == null)
      		{
      			return;
      		}
      		// Rebuilt from scratch each time, so after a delete the list matches the shortened
      		// collection index for index.
      		listAccounts.Items.Clear();
	  		int i;
	  		for (i=0;i<m_MainForm.m_AccountManager.Count;i++)
	  		{
	  			listAccounts.Items.Insert(i, m_MainForm.m_AccountManager[i].AccountName);
	  		}
			if(m_bAutoAddItem) {
				// Only on opening: a reload after a delete must not start Add again.
				m_bAutoAddItem = false;
				btnAdd_Click(this, null);
			}
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			panelAccount.Enabled =  true;
			// Only one panel is enabled at a time, so the list and its buttons cannot be used
			// while fields are being entered.
			panelControls.Enabled = false;
			editPort.Text = "110"; // default
			editInterval.Text = "5"; // default 
			editName.Focus();
		}
		
		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			if (listAccounts.SelectedIndex == -1) {
				MessageBox.Show("Select item to delete!");
				return;
			}
			string question = "Delete account '" +
				m_MainForm.m_AccountManager[listAccounts.SelectedIndex].AccountName + "'?";
			DialogResult result = MessageBox.Show (question, "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			if (result == DialogResult.Yes) {
				// The selected index is read here, before the reload below clears the list and its
				// selection.
				m_MainForm.m_AccountManager.Remove(listAccounts.SelectedIndex);
				AccountsForm_Load(null, null);
				m_bItemsChanged = true;				
			}
		}
		
		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			if (listAccounts.SelectedIndex == -1) {
				MessageBox.Show("Select item to edit!");
				return;
			}
			DalleRel.AccountCollection.AccountData account =
				m_MainForm.m_AccountManager[listAccounts.SelectedIndex];
			editName.Text = account.AccountName;
			editUsername.Text = account.Username;
			editPassword.Text = account.Password;
			editServer.Text = account.ServerName;
			editPort.Text = account.ServerPort.ToString();
			editInterval.Text = account.Interval.ToString();
			checkEnable.Checked = account.Enabled;
			m_iID = account.AccountID;
			panelAccount.Enabled =  true;
			panelControls.Enabled = false;
			m_bEdit = true;
			editName.Focus();
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			DalleRel.AccountCollection.AccountData account =
				new DalleRel.AccountCollection.AccountData();

			account.AccountName = editName.Text;
			account.Username = editUsername.Text;
			account.Password = editPassword.Text;
			account.ServerName = editServer.Text;
			account.AccountID = m_iID;
			// Checked after the text fields are copied but before the numbers are parsed, so an
			// empty port gives this message rather than the numeric one.
			if (editName.Text == "" || editUsername.Text == "" || editPassword.Text == ""
				|| editServer.Text == "" || editPort.Text == ""
				|| editInterval.Text == "")
			{
				MessageBox.Show("Fields cannot be empty");
				return;
			}
			try
			{
				// Any Int32 is accepted; "x9" raises FormatException and a value past Int32 range
				// raises OverflowException, and each return leaves the form in its editing state.
				account.ServerPort = System.Convert.ToInt32(editPort.Text);
				account.Interval = System.Convert.ToInt32(editInterval.Text);
			}
			catch (ArgumentException)
			{
				MessageBox.Show("Port and Interval values must be numeric");
				return;
			}
			catch(FormatException)
			{
				MessageBox.Show("Port and Interval values must be numeric");
				return;
			}
			catch(OverflowException)
			{
				MessageBox.Show("Port and Interval values must be numeric");
				return;
			}
			account.Enabled = checkEnable.Checked;
	   		if (m_bEdit)
			{
				int pos = listAccounts.SelectedIndex;
				// The name only has to differ from the other entries: the entry at pos itself is
				// skipped, so keeping an unchanged name passes.
				if (m_MainForm.m_AccountManager.IsNameUnique(account.AccountName, pos))
				{
					// RemoveAt then Insert at the same index replaces the entry without moving it,
					// which keeps list and collection aligned.
					m_MainForm.m_AccountManager.RemoveAt(pos);
					m_MainForm.m_AccountManager.Insert(pos, account);
					m_bItemsChanged = true;				
				}
				else
				{
					MessageBox.Show("Use unique account name");
					return;
				}
			}
			else
			{
				if (m_MainForm.m_AccountManager.IsNameUnique (account.AccountName))
				{
					// The new ID is one more than the ID of the last entry: with IDs 2 and 3
					// present it is 4, and with an empty collection it is 1.
					int i = 0;
					if (m_MainForm.m_AccountManager.Count > 0)
					{
						i = m_MainForm.m_AccountManager[m_MainForm.m_AccountManager.Count - 1].AccountID;
					}
					account.AccountID = i + 1;
					m_MainForm.m_AccountManager.Add(account);
					m_bItemsChanged = true;				
				}
				else
				{
					MessageBox.Show("Use unique account name");
					return;
				}
			}
			
			// Refilled so that the new or renamed entry shows at its collection index.
			listAccounts.Items.Clear();
	  		for (int i=0;i<m_MainForm.m_AccountManager.Count;i++)
	  		{
	  			listAccounts.Items.Insert(i, m_MainForm.m_AccountManager[i].AccountName);
	  		}
			m_bEdit = false;
			panelAccount.Enabled = false;
			panelControls.Enabled = true;
			// ClearValues empties port and interval too; Add puts their defaults back the next
			// time.
			ClearValues();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			m_bEdit = false;			
			panelAccount.Enabled =  false;
			panelControls.Enabled = true;
			ClearValues();
		}
		
		private void ClearValues()
		{
			editName.Text = "";
			editUsername.Text = "";
			editPassword.Text = "";
			editServer.Text = "";
			editPort.Text = "";
			checkEnable.Checked = true;
			editInterval.Text = "";
		}

		private void AccountsForm_Closed(object sender, System.EventArgs e)
		{
			// Runs however the form closes, so the collection is written even when nothing
			// changed.
			m_MainForm.m_AccountManager.SaveData();
			Close();
		}
	}
}
