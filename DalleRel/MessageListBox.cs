using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalleRel
{
	/// <summary>
	/// MessageListBox Control
	/// </summary>
	public class MessageListBox : OwnerDrawnListBox
	{
		private const int FONT_SIZE = 10;
		private const int DRAW_OFFSET = 5;
		public ContextMenu m_TapHoldMenu = null;
		public ImageList m_ImageList = null;

		// Mail Msg Event Members and Handlers
		public class MailMsgEventArgs : EventArgs
		{
			private int m_iSelectedItem;

			public int SelectedItem
			{
				get { return m_iSelectedItem; }
			}

			public MailMsgEventArgs(int iSelectedItem)
			{
				m_iSelectedItem = iSelectedItem;
			}
		}

		public delegate void MailMsgEventHandler(object sender, MailMsgEventArgs args);

		public event MailMsgEventHandler MailMsg;

		protected const uint GN_CONTEXTMENU = 1000;
		protected const uint SHRG_RETURNCMD = 0x00000001;

		[DllImport("coredll", EntryPoint="GetCapture")]
		private static extern IntPtr GetCapture();

		[DllImport("aygshell", EntryPoint="SHRecognizeGesture")]
		private static extern uint SHRecognizeGesture(SHRGINFO shrgInfo);
		
		[StructLayout(LayoutKind.Sequential)]
		protected class SHRGINFO 
		{
			public uint cbSize;
			public IntPtr hwndClient;
			public int x;
			public int y;
			public uint dwFlags;
		}


		public MessageListBox()
		{
			// Change the item height to be the same as the size of the image buttons+some margin
			Graphics g = CreateGraphics();
			// 30 pixels fits the first line at y and the second line at y+13.
			this.ItemHeight = 30;
			g.Dispose();
		}

		private Color CalcTextColor(Color backgroundColor)
		{
			// Mono Color - Differentiate only by Brightness
			// Sum of RGB > 256 - Black Text
			//         else = White text
			if(backgroundColor.Equals(Color.Empty) == true)
				return Color.Black;

			// The sum ranges from 0 to 765, so only fairly dark backgrounds (256 or less) get
			// white text.
			int iBrightness = (backgroundColor.R+backgroundColor.G+backgroundColor.B);

			if(iBrightness > 256)
				return Color.Black;
			else
				return Color.White;
		}

		/// <summary>
		/// The selected item has been clicked - fire the selection event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnItemSelected(MailMsgEventArgs e)
		{
			if (MailMsg != null)
			{
				this.MailMsg(this, e);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Prepare the graphics object off screen image
            Graphics g = Graphics.FromImage(OffScreen);
            using (SolidBrush sBackBrush = new SolidBrush(this.BackColor))
                g.FillRectangle(sBackBrush, this.ClientRectangle);
            int y=0;
			// Adjust the drawing width, if the scrollbar is visible
			int iListBoxWidth = this.ClientSize.Width - (this.VScrollBar.Visible == true ? this.VScrollBar.Width : 0);
   			// Iterate over all the available items, and draw the combination of the Icon and text
			for (int iPos = this.VScrollBar.Value; iPos < this.VScrollBar.Value + this.DrawCount; iPos++, y += this.ItemHeight)
			{
                Color sFontColor;
				// Highlight the selected item
				if (iPos == this.SelectedIndex)
				{
					using (SolidBrush sHighlightBrush = new SolidBrush(SystemColors.Highlight))
						g.FillRectangle(sHighlightBrush, 0,y,iListBoxWidth, ItemHeight);
                    sFontColor = Color.Red;
				} 
				else
				{
					sFontColor = this.ForeColor;
				}

				// Stripes every even row. The selected row is excluded so its highlight is not
				// painted over.
				if(iPos != this.SelectedIndex && iPos/2*2 == iPos)
				{
					using (SolidBrush sStripeBrush = new SolidBrush(Color.LightBlue))
						g.FillRectangle(sStripeBrush, 0, y, iListBoxWidth, ItemHeight);
				}

				Font sFontSubject   = new Font("Arial", 8, FontStyle.Regular);
				Font sFontNormal    = new Font("Arial", FONT_SIZE-3, FontStyle.Regular);
				SolidBrush sFontBrush = new SolidBrush(sFontColor);

				string sModifiedString  = FitString(g, sFontNormal, this.Items[iPos].From, iListBoxWidth-85);

				g.DrawString(sModifiedString, sFontNormal, sFontBrush, 25, y);
				g.DrawString(this.Items[iPos].Date, sFontNormal, sFontBrush, iListBoxWidth-60, y);

				// Integer division rounds down, so 1500 bytes shows as "1k" and anything under
				// 1024 shows as "0k".
				sModifiedString = (this.Items[iPos].MessageSize/1024).ToString()+"k";

				int iBytesWidth =  (int) g.MeasureString(sModifiedString, sFontSubject).Width;
				
				// Right-aligned on the second text line, DRAW_OFFSET from the edge. The subject is
				// then fitted into the space left of it.
				g.DrawString(sModifiedString, sFontSubject, sFontBrush, iListBoxWidth-(iBytesWidth+DRAW_OFFSET), y+13);

				sModifiedString = FitString(g, sFontSubject, this.Items[iPos].Subject, iListBoxWidth-(FONT_SIZE+iBytesWidth));

				g.DrawString(sModifiedString, sFontSubject, sFontBrush, DRAW_OFFSET, y+13);
				sFontBrush.Dispose();
				sFontSubject.Dispose();
				sFontNormal.Dispose();
                if (m_ImageList != null)
				{
					Bitmap oBM = null;
					
					if (this.Items[iPos].FlagNew)
					{
						// Images 0 and 1 are used for read mail and 2 and 3 for new mail; the odd
						// index of each pair marks deletion. The list needs at least four images.
						oBM = ((this.Items[iPos].FlagDelete == false)? 
							(Bitmap)m_ImageList.Images[2]: 
							(Bitmap)m_ImageList.Images[3]);
					}
					else
					{
						oBM = ((this.Items[iPos].FlagDelete == false)? 
							(Bitmap)m_ImageList.Images[0]: 
							(Bitmap)m_ImageList.Images[1]);
					}
					g.DrawImage(oBM, DRAW_OFFSET, y+2, new Rectangle(0,0, 16, 11), GraphicsUnit.Pixel);
				}
			}
			// Paint the offscreen image to the given Graphics object
			e.Graphics.DrawImage(OffScreen, 0, 0);
			g.Dispose();
		}

	
		/// <summary>
		/// Paint the background of the control
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Add a border around the control
			using (Pen sBorderPen = new Pen(Color.Black))
				e.Graphics.DrawRectangle(sBorderPen, 0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);
		}

		public void Redraw()
		{
			// Reassigning Bounds before Refresh forces the control to repaint fully.
			this.Bounds = this.Bounds;
			this.Refresh();
		}

		/// <summary>
		/// Generic MouseDown handler
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Calculate the index of the item that was selected
			int index = this.VScrollValue + (e.Y / ItemHeight);
			// what coordinates where hit at the calculated Item index
			int itemY = (e.Y / ItemHeight);

			// Hit area of the image button
			Rectangle itemImage = new Rectangle(DRAW_OFFSET, itemY * ItemHeight + 2, 16, 11);
		    bool bFireClickEvent = false;

			// This hit rectangle matches where the icon is drawn in OnPaint. The count check
			// ignores taps below the last item, since index can run past the list there.
			if (itemImage.Contains(e.X,e.Y) == true && this.Items.Count > index)
			{
				this.Items[index].FlagDelete = !this.Items[index].FlagDelete;
				// The icon tap returns early. It neither changes the selection nor raises MailMsg.
				this.Redraw();
				return;
			}

			// re-generate the event
			base.OnMouseDown(e);

			if(m_TapHoldMenu != null)
			{
				// Briefly taking capture and then reading GetCapture yields this control's native
				// window handle for the gesture call; capture is released right after.
				this.Capture = true;
				IntPtr pHwnd = GetCapture();
				this.Capture = false;

				SHRGINFO shrgInfo;

				shrgInfo = new SHRGINFO();
				// cbSize must hold the marshalled size of the structure for the native call to
				// accept it.
				shrgInfo.cbSize = (uint)Marshal.SizeOf(shrgInfo);
				shrgInfo.hwndClient = pHwnd;
				shrgInfo.x = e.X;
				shrgInfo.y = e.Y;
				shrgInfo.dwFlags = SHRG_RETURNCMD;

				// With SHRG_RETURNCMD, SHRecognizeGesture returns GN_CONTEXTMENU on a tap-and-hold
				// instead of sending a notification, so any other result is treated as a plain
				// tap.
				if(GN_CONTEXTMENU == SHRecognizeGesture(shrgInfo))
				{
					m_TapHoldMenu.Show( this, new Point(e.X, e.Y));
				}
				else
				{
					bFireClickEvent = true;
				}
			}
			else
			{
				bFireClickEvent = true;
			}

			// SelectedIndex is read after base.OnMouseDown, so it reflects the row just tapped.
			if(bFireClickEvent == true)
			{
				MailMsgEventArgs objArgs = new MailMsgEventArgs(this.SelectedIndex);
				this.OnItemSelected(objArgs);
			}

			// force refresh as SelectedIndex does not always cause the OnPaint() 
			// event to be generated
			this.Refresh();
		}
        private string FitString(Graphics g, Font f, string s, int iWantedWidth)
        {
            string sTemp = s;
            SizeF fWidth = g.MeasureString(sTemp, f);

            // Text that already fits is returned unchanged. Otherwise characters are dropped from
            // the end until the text plus "..." fits, or none is left.
            if (fWidth.Width <= iWantedWidth)
                return s;

            while (fWidth.Width > iWantedWidth && sTemp.Length > 0)
            {
                sTemp = sTemp.Remove(sTemp.Length - 1, 1);
                fWidth = g.MeasureString(sTemp + "...", f);
            }

            return sTemp + "...";
        }

    }
}
