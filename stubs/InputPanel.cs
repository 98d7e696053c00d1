// Stand-in for the Pocket PC's soft keyboard (Microsoft.WindowsCE.Forms.InputPanel), which
// no registry serves and this platform has no device for. It holds only the member that
// AccountsForm sets and does nothing with it.
namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		private bool m_bEnabled;

		public bool Enabled
		{
			get { return m_bEnabled; }
			set { m_bEnabled = value; }
		}
	}
}
