namespace NorveNix
{
	partial class AboutForm
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.Label labelRegName;
		private System.Windows.Forms.Label labelRegCode;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.Label labelCode;
		private System.Windows.Forms.Timer timer1;
	
		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutForm));
			this.timer1 = new System.Windows.Forms.Timer();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.labelRegName = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.labelRegCode = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.labelName = new System.Windows.Forms.Label();
			this.labelCode = new System.Windows.Forms.Label();
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, -16);
			this.pictureBox1.Size = new System.Drawing.Size(240, 104);
			this.labelRegName.Location = new System.Drawing.Point(8, 112);
			this.labelRegName.Size = new System.Drawing.Size(224, 16);
			this.labelRegName.Text = "This program is unregistered ";
			this.labelRegName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.labelVersion.Location = new System.Drawing.Point(8, 92);
			this.labelVersion.Size = new System.Drawing.Size(224, 16);
			this.labelVersion.Text = "Version 1.0 Build 040120";
			this.labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.labelRegCode.Location = new System.Drawing.Point(8, 152);
			this.labelRegCode.Size = new System.Drawing.Size(224, 16);
			this.labelRegCode.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.label1.Location = new System.Drawing.Point(8, 192);
			this.label1.Size = new System.Drawing.Size(224, 16);
			this.label1.Text = "Web: www.examplesoft.example/pocket";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.label2.Location = new System.Drawing.Point(8, 208);
			this.label2.Size = new System.Drawing.Size(224, 16);
			this.label2.Text = "Contact: info@examplesoft.example";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.label4.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
			this.label4.Location = new System.Drawing.Point(0, 228);
			this.label4.Size = new System.Drawing.Size(240, 20);
			this.label4.Text = "© 2003 Example Software. All Rights Reserved.";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; 
			this.labelName.Location = new System.Drawing.Point(8, 132);
			this.labelName.Size = new System.Drawing.Size(224, 16);
			this.labelName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.labelCode.Location = new System.Drawing.Point(8, 172);
			this.labelCode.Size = new System.Drawing.Size(224, 16);
			this.labelCode.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			
			this.Controls.Add(this.labelCode);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.labelRegCode);
			this.Controls.Add(this.labelRegName);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.pictureBox1);
			this.Text = "PEC about ";
			this.Load += new System.EventHandler(this.AboutForm_Load);
		}
		#endregion
	}
}
