using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleRel
{
	/// <summary>
	/// Base of the owner-drawn message list. It keeps the items, the selection, the off-screen
	/// bitmap and a vertical scroll bar; the derived class paints the rows.
	/// </summary>
	public class OwnerDrawnListBox : System.Windows.Forms.Control
	{
		private MessageCollection m_Items;
		private System.Windows.Forms.VScrollBar m_VScrollBar;
		private Bitmap m_OffScreen;
		private int m_iItemHeight;
		private int m_iSelectedIndex;

		public OwnerDrawnListBox()
		{
			m_Items = new MessageCollection();
			m_iItemHeight = 16;
			m_iSelectedIndex = -1;

			m_VScrollBar = new System.Windows.Forms.VScrollBar();
			m_VScrollBar.Dock = System.Windows.Forms.DockStyle.Right;
			m_VScrollBar.Visible = false;
			m_VScrollBar.ValueChanged += new System.EventHandler(this.VScrollBar_ValueChanged);
			this.Controls.Add(m_VScrollBar);
		}

		/// <summary>
		/// Bitmap of the client area that OnPaint draws into, made anew when the size changes
		/// </summary>
		protected Bitmap OffScreen
		{
			get
			{
				int iWidth = Math.Max(1, this.ClientSize.Width);
				int iHeight = Math.Max(1, this.ClientSize.Height);
				if (m_OffScreen == null || m_OffScreen.Width != iWidth || m_OffScreen.Height != iHeight)
				{
					if (m_OffScreen != null)
						m_OffScreen.Dispose();
					m_OffScreen = new Bitmap(iWidth, iHeight);
				}
				return m_OffScreen;
			}
		}

		protected System.Windows.Forms.VScrollBar VScrollBar
		{
			get { return m_VScrollBar; }
		}

		protected int VScrollValue
		{
			get { return m_VScrollBar.Value; }
		}

		/// <summary>
		/// Rows to draw from the scroll bar's value: those that fit, never past the last item
		/// </summary>
		protected int DrawCount
		{
			get { return Math.Min(VisibleRows, m_Items.Count - m_VScrollBar.Value); }
		}

		private int VisibleRows
		{
			get { return Math.Max(1, this.ClientSize.Height / m_iItemHeight); }
		}

		public int ItemHeight
		{
			get { return m_iItemHeight; }
			set { m_iItemHeight = value; }
		}

		/// <summary>
		/// Position of the selected item, -1 for none
		/// </summary>
		public int SelectedIndex
		{
			get { return m_iSelectedIndex; }
			set
			{
				m_iSelectedIndex = value;
				this.Invalidate();
			}
		}

		public MessageCollection Items
		{
			get { return m_Items; }
		}

		/// <summary>
		/// The scroll range follows the item count; the bar shows only when the rows don't all fit
		/// </summary>
		private void UpdateScrollBar()
		{
			if (m_iSelectedIndex >= m_Items.Count)
				m_iSelectedIndex = -1;
			if (m_Items.Count > VisibleRows)
			{
				m_VScrollBar.Minimum = 0;
				m_VScrollBar.Maximum = m_Items.Count - 1;
				m_VScrollBar.LargeChange = VisibleRows;
				m_VScrollBar.Value = Math.Min(m_VScrollBar.Value, m_Items.Count - VisibleRows);
				m_VScrollBar.Visible = true;
			}
			else
			{
				m_VScrollBar.Value = 0;
				m_VScrollBar.Visible = false;
			}
		}

		public override void Refresh()
		{
			UpdateScrollBar();
			base.Refresh();
		}

		protected override void OnResize(EventArgs e)
		{
			UpdateScrollBar();
			base.OnResize(e);
			this.Invalidate();
		}

		/// <summary>
		/// Selects the row under the pointer when an item is there
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			int index = this.VScrollValue + (e.Y / m_iItemHeight);
			if (index < m_Items.Count)
				this.SelectedIndex = index;
			base.OnMouseDown(e);
		}

		private void VScrollBar_ValueChanged(object sender, System.EventArgs e)
		{
			this.Invalidate();
		}
	}
}
