using System;

namespace NorveNix
{
	/// <summary>
	/// Licence state shown in the About box. No registration code can be verified on this
	/// platform, so the program stays unregistered: Registered is always false and the name and
	/// code are empty.
	/// </summary>
	public class Register
	{
		private bool m_bRegistered;
		private string m_strRegName;
		private string m_strRegCode;

		public Register()
		{
			m_bRegistered = false;
			m_strRegName = "";
			m_strRegCode = "";
		}

		public bool Registered
		{
			get { return m_bRegistered; }
		}

		public string RegName
		{
			get { return m_strRegName; }
		}

		public string RegCode
		{
			get { return m_strRegCode; }
		}
	}
}
