/*
 * Shows the about dialog, filling its registration labels from the main form's register: name and
 * code when registered, otherwise a not-registered notice with the code caption hidden.
 */
using System;
using System.Windows.Forms;

namespace NorveNix
{
	public partial class AboutForm : System.Windows.Forms.Form
	{
		public AboutForm(MainForm main)
		{
			InitializeComponent();
			if (main.m_Register.Registered) {
				labelRegName.Text = "This program is registered to:";
				labelName.Text = main.m_Register.RegName;
				labelRegCode.Text = "Registration code:";
				labelCode.Text = main.m_Register.RegCode;
			}
			else {
				labelRegName.Text = "This program is not registered";
				// labelName and labelCode get no text in this branch, so they stay blank.
				labelRegCode.Visible = false;
			}
		}
		protected override void Dispose( bool disposing)
		{
			base.Dispose (disposing);
		}

		private void AboutForm_Load(object sender, System.EventArgs e)
		{
		
		}
	}
}
