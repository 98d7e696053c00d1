using System;
using System.Reflection;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace DalleRel
{
	/// <summary>
	/// The Account Data Container for MailClient.
	/// </summary>
	public class AccountCollection : CollectionBase
	{
		private string m_strFileName;
		public AccountCollection()
		{
			string strExecutingProgramPath;

			// CodeBase is the assembly location as a URI string. Only its directory part is kept,
			// so Accounts.xml always sits beside the executing assembly.
			strExecutingProgramPath = Assembly.GetExecutingAssembly().GetName().CodeBase;

			// A CodeBase is a URI such as file:///dir/NorveNix.exe; its local path gives the folder.
			string strPath = Path.GetDirectoryName(new Uri(strExecutingProgramPath).LocalPath);
			// Fixed once here. LoadData and SaveData both read and write only this path.
			m_strFileName = Path.Combine(strPath, "Accounts.xml");
		}

		/// <summary>
		/// Walks the whole list on every read. An empty list gives 0.
		/// </summary>
		public int EnabledCount
		{
			get
			{
				int iCount = 0;
				for (int i = 0; i < Count; i++)
				{
					if (this[i].Enabled) { iCount++; }
				}

				return iCount;
			}
		}

		// Container object used to hold the settings of one mail account.
		public class AccountData
		{
			// Private class members
			private string m_strName;
			private int    m_iAccountID;
			private string m_strUsername;
			private string m_strPassword;
			private int    m_iInterval;

			/// <summary>
			/// Runtime-only state, reset by LoadData and never written by SaveData.
			/// </summary>
			private int    m_iTimeToCheck;
			private bool   m_bAccessInProgress;

			private int    m_iPort;
			private string m_strMailServer;
			private bool   m_bEnabled;
			private int    m_iMessageCount;
			private int    m_iNewMessageCount;

			// ------------------------------
			// constructor...
			public AccountData()
			{
				m_strName = "";
				m_strUsername = "";
				m_strPassword = "";
				m_strMailServer = "";
				// Stays -1 when the file has no Interval attribute.
				m_iInterval = -1;
				// The standard POP3 port, kept when the file has no Port attribute.
				m_iPort = 110;
				m_iMessageCount = 0;
				m_iNewMessageCount = 0;
			}
			// ------------------------------
			public string AccountName
			{
				get { return m_strName; }
				set { m_strName = value; }
			}
			// ------------------------------
			public int AccountID
			{
				get { return m_iAccountID; }
				set { m_iAccountID = value; }
			}
			// ------------------------------
			public string Username
			{
				get { return m_strUsername; }
				set { m_strUsername = value; }
			}  
			// ------------------------------
			public string Password
			{
				get { return m_strPassword; }
				set { m_strPassword = value; }
			}
			// ------------------------------
			public int Interval
			{
				get { return m_iInterval; }
				set { m_iInterval = value; }
			}  
			// ------------------------------
			public int TimeToCheck
			{
				get { return m_iTimeToCheck; }
				set { m_iTimeToCheck = value; }
			}  
			// ------------------------------
			public bool AccessInProgress
			{
				get { return m_bAccessInProgress; }
				set { m_bAccessInProgress = value; }
			}    
			// ------------------------------
			public int ServerPort
			{
				get { return m_iPort; }
				set { m_iPort = value; }
			}  
			// ------------------------------
			public string ServerName
			{
				get {	return m_strMailServer; }
				set { m_strMailServer = value; }
			}
			// ------------------------------
			public bool Enabled
			{
				get { return m_bEnabled; }
				set { m_bEnabled = value; }
			}
			// ------------------------------
			public int MessageCount
			{
				get { return m_iMessageCount; }
				set { m_iMessageCount = value; }
			}
			// ------------------------------
			public int NewMessageCount
			{
				get { return m_iNewMessageCount; }
				set { m_iNewMessageCount = value; }
			}
		}

		// ------------------------------
		/// <summary>
		/// Opener for the List Collection.
		/// </summary>
		/// <param name="index">Integer value of the element index to retrieve.</param>
		public AccountData this[ int index ]
		{
			get
			{
				// Valid range is 0..Count-1. Outside it this throws IndexOutOfRangeException, not
				// the ArgumentOutOfRangeException of the underlying list.
				if ( index > Count - 1 || index < 0 ) throw new System.IndexOutOfRangeException();
				return (AccountData)(List[index]);
			}
		}
		// ------------------------------
		/// <summary>
		/// Adds a new account to the accounts collection.
		/// </summary>
		/// <param name="AccData">The AccountData object containing the values to insert into the account list.</param>
		public void Add(AccountData AccData) 
		{
			List.Add(AccData);
		}
		// ------------------------------
		/// <summary>
		/// Remove an account from the accounts collection.
		/// </summary>
		/// <param name="index">The index into the collection that we are going to remove.</param>
		public void Remove(int index) 
		{
			if ( index > Count - 1 || index < 0 ) throw new System.IndexOutOfRangeException();
			List.RemoveAt(index);
		}		
		// ------------------------------
		/// <summary>
		/// Insert an account in the accounts collection at a specified point.
		/// </summary>
		/// <param name="index">The index in the collection that we are going to insert before.</param>
		public void Insert(int index, AccountData AccData)
		{
			// There is no range check here. List.Insert accepts 0..Count, where index == Count
			// appends, and throws ArgumentOutOfRangeException otherwise.
			List.Insert(index, AccData);
		}
		// ------------------------------
		public bool IsNameUnique(string strAccountName)
		{
			// Exact, case-sensitive match. An empty list always gives true.
			bool bIsUnique = true;
			for (int i = 0; i < List.Count; i++)
			{
				if ( ((AccountData)List[i]).AccountName == strAccountName )
				{
					bIsUnique = false;
					break;
				}
			}
			return bIsUnique;
		}
		/// <summary>
		/// iItemID is compared with the list position i, not with AccountID. The entry at that
		/// position is skipped, so renaming item 2 to its own current name still counts as unique.
		/// </summary>
		public bool IsNameUnique(string strAccountName, int iItemID)
		{
			bool bIsUnique = true;
			for (int i = 0; i < List.Count; i++)
			{
				if ( ((AccountData)List[i]).AccountName == strAccountName && i != iItemID)
				{
					bIsUnique = false;
					break;
				}
			}
			return bIsUnique;
		}

		public bool LoadData()
		{
			int iAccountID = 0;
			XmlNodeReader reader = null;
			bool bLoadedOK = false;

			// The list is emptied first, so a missing file leaves it empty. If a later exception
			// escapes, the accounts added before it stay in the list.
			Clear();

			try
			{
				// Load the XML file as a stream into an XmlDocument and read it
				// through an XmlNodeReader.
				System.IO.StreamReader sr = new StreamReader(m_strFileName);
				XmlDocument doc = new XmlDocument();
				// With no resolver, loading fetches no external DTDs or entities.
				doc.XmlResolver = null;
				// The stream closes once the load ends, also when a malformed file makes it throw;
				// XmlDocument then holds the whole file in memory.
				try
				{
					doc.Load(sr);
				}
				finally
				{
					sr.Close();
				}
				reader = new XmlNodeReader(doc);

				// Move to the first element in the document.
				reader.MoveToContent();

				// Read until the end of the file.
				while (reader.Read())
				{
					if (reader.IsStartElement() && reader.HasAttributes)
					{
						// Any start element with attributes becomes an account. The element name
						// is never checked, and the attribute-less <Accounts> root that SaveData
						// writes is skipped. Unknown attributes are ignored, and missing ones keep
						// the AccountData constructor defaults.
						AccountData AccData = new AccountData();

						// Process all the attributes on the current node
						for (int i = 0; i < reader.AttributeCount; i++)
						{
							// Move to the attribute
							reader.MoveToAttribute(i);

							switch (reader.Name)
							{
									// Account name
								case "AccountName":
									AccData.AccountName = reader.Value;
									break;
								case "Username":
									AccData.Username = reader.Value;
									break;
								case "Password":
									AccData.Password = reader.Value;
									break;
								case "Server":
									AccData.ServerName = reader.Value;
									break;
								case "Port":
									// Convert throws FormatException on a non-numeric value. Only
									// FileNotFoundException is caught below, so this leaves
									// LoadData after the reader is closed.
									AccData.ServerPort = Convert.ToInt32(reader.Value);
									break;
								case "Enabled":
									// Convert.ToBoolean accepts the "True"/"False" text that
									// SaveData writes through bool.ToString.
									AccData.Enabled = Convert.ToBoolean(reader.Value);
									break;
								case "Interval":
									AccData.Interval = Convert.ToInt32(reader.Value);
									break;
							}
						}

						// Add this item to the collection of accounts
						AccData.AccountID = iAccountID++;
						// AccountID is handed out from 0 in file order, so right after a load it
						// equals the list position. It is never saved, and AccessInProgress and
						// TimeToCheck are not saved either.
						AccData.AccessInProgress = false;
						AccData.TimeToCheck = 1; // defaults to in one second.
						Add(AccData);
					}
				}

				bLoadedOK = true;
			}
			catch (System.IO.FileNotFoundException)
			{
				// If this happens, it just means that the Accounts.xml file doesn't exist yet, and
				// we just need to continue on and have the list be empty.
            }
			finally
			{
				// Make sure the Reader gets closed, even if errors occur
				if (reader != null)
				{
					reader.Close();
				}
			}
			// True only when the whole file was read. A missing file returns false with an empty
			// list.
			return bLoadedOK;
		}	
		// ------------------------------
		/// <summary>
		/// Saves the Login Accounts list to an XML file.
		/// </summary>
		public void SaveData() 
		{
			// If the file doesn't exist, create it
			XmlTextWriter textWriter = new XmlTextWriter(m_strFileName, System.Text.Encoding.UTF8);
			// The writer created above replaces any existing file, so every save rewrites the full
			// list.
			textWriter.Formatting = Formatting.Indented;

			// true writes standalone="yes" in the XML declaration.
			textWriter.WriteStartDocument(true);
            textWriter.WriteStartElement("Accounts");

			for ( int i = 0; i < Count; i++ )
			{
				AccountData AccData = this[i];

				// Attribute names must match the cases in LoadData, or the value is lost on the
				// next load.
				textWriter.WriteStartElement("Account");
				textWriter.WriteAttributeString("AccountName", AccData.AccountName);
				textWriter.WriteAttributeString("Username", AccData.Username);
				textWriter.WriteAttributeString("Password", AccData.Password);
				textWriter.WriteAttributeString("Server", AccData.ServerName);
				textWriter.WriteAttributeString("Port", AccData.ServerPort.ToString());
				textWriter.WriteAttributeString("Interval", AccData.Interval.ToString());
				textWriter.WriteAttributeString("Enabled", AccData.Enabled.ToString());
				textWriter.WriteEndElement();
			}

			textWriter.WriteEndElement();
			textWriter.WriteEndDocument();
			textWriter.Close();
		}



        /// <summary>
        /// Static helpers only. Each call acquires its own verify-only context, with no stored key
        /// container, and releases it before returning.
        /// </summary>
        public class Crypto
        {
            //  disable creation of the main class.
            private Crypto()
            { }

            // Bytes of the random salt that goes ahead of the encrypted data.
            private const int SALT_LENGTH = 16;
            // PBKDF2 rounds that stretch the passphrase.
            private const int KEY_ROUNDS = 600000;

            /// <summary>
            /// Encrypt bytes.
            /// </summary>
            /// <param name="passphrase">Password to use for encryption. Cannot be null.</param>
            /// <param name="data">Data to encrypt. Cannot be null.</param>
            /// <returns>The salt, then the encrypted data.</returns>
            public static byte[] Encrypt(string passphrase, byte[] data)
            {
                byte[] final = null;
                // A new salt each time, so the same data and passphrase never encrypt alike.
                byte[] salt = new byte[SALT_LENGTH];
                using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider())
                    random.GetBytes(salt);

                // variables
                IntPtr hProv = IntPtr.Zero;
                IntPtr hKey = IntPtr.Zero;

                try
                {
                    // get handle to service provider (encryption library).
                    if (!WinApi.CryptAcquireContext(ref hProv, null, WinApi.MS_ENH_RSA_AES_PROV, WinApi.PROV_RSA_AES, WinApi.CRYPT_VERIFYCONTEXT))
                        Failed("CryptAcquireContext");

                    // get a crypt key from the hash of the passphrase.
                    hKey = GetCryptoKey(hProv, passphrase, salt);

                    // Encrypt the buffer
                    uint dwLen = (uint)data.Length;
                    uint dwBufLen = (uint)data.Length;

                    // The first pass passes a null buffer, so the provider only reports the
                    // ciphertext size in dwLen. With the padded 16-byte AES blocks, 10 bytes report
                    // 16, and 16 bytes report 32.
                    if (!WinApi.CryptEncrypt(hKey, IntPtr.Zero, true, 0, null, ref dwLen, dwBufLen))
                        Failed("CryptEncrypt");

                    final = new byte[dwLen];
                    Buffer.BlockCopy(data, 0, final, 0, data.Length);

                    // dwLen was overwritten with the required size. It must go back to the
                    // plaintext length, while dwBufLen gives the full capacity of final.
                    dwLen = (uint)data.Length;
                    dwBufLen = (uint)final.Length;

                    // Encrypts in place inside final. Final=true makes the provider add the
                    // padding.
                    if (!WinApi.CryptEncrypt(hKey, IntPtr.Zero, true, 0, final, ref dwLen, dwBufLen))
                        Failed("CryptEncrypt");
                }
                finally
                {
                    // destroy the key and release handle to library.
                    if (hKey != IntPtr.Zero)
                        WinApi.CryptDestroyKey(hKey);
                    // Released only after the key is destroyed, because the key belongs to this
                    // context.
                    if (hProv != IntPtr.Zero)
                        WinApi.CryptReleaseContext(hProv, 0);
                }

                // return the salt and the encrypted data.
                byte[] salted = new byte[SALT_LENGTH + final.Length];
                Buffer.BlockCopy(salt, 0, salted, 0, SALT_LENGTH);
                Buffer.BlockCopy(final, 0, salted, SALT_LENGTH, final.Length);
                return salted;
            }

            /// <summary>
            /// Decrypt bytes.
            /// </summary>
            /// <param name="passphrase">Password to use for decryption. Cannot be null.</param>
            /// <param name="data">Salt and data from Encrypt. Cannot be null.</param>
            /// <returns>Decrypted data.</returns>
            public static byte[] Decrypt(string passphrase, byte[] data)
            {
                // Decryption works in place, so a copy keeps the caller's array unchanged. The
                // salt that Encrypt put first is split off.
                byte[] salt = new byte[SALT_LENGTH];
                Buffer.BlockCopy(data, 0, salt, 0, SALT_LENGTH);
                byte[] input = new byte[data.Length - SALT_LENGTH];
                Buffer.BlockCopy(data, SALT_LENGTH, input, 0, input.Length);
                byte[] final = null;

                // variables
                IntPtr hProv = IntPtr.Zero;
                IntPtr hKey = IntPtr.Zero;

                try
                {
                    // get handle to service provider (encryption library).
                    if (!WinApi.CryptAcquireContext(ref hProv, null, WinApi.MS_ENH_RSA_AES_PROV, WinApi.PROV_RSA_AES, WinApi.CRYPT_VERIFYCONTEXT))
                        Failed("CryptAcquireContext");

                    // get a crypt key from the hash of the passphrase.
                    hKey = GetCryptoKey(hProv, passphrase, salt);

                    // decrypt the buffer
                    uint dwLen = (uint)input.Length;

                    // On return dwLen holds the plaintext length with padding removed, e.g. 16
                    // bytes in, 10 out. The result is trimmed to that length below.
                    if (!WinApi.CryptDecrypt(hKey, IntPtr.Zero, true, 0, input, ref dwLen))
                        Failed("CryptDecrypt");

                    // allocate the buffer for the decrypted data.
                    final = new byte[dwLen];
                    // copy the decrypt data.
                    Buffer.BlockCopy(input, 0, final, 0, (int)dwLen);
                }
                finally
                {
                    // destroy the key and release handle to library.
                    if (hKey != IntPtr.Zero)
                        WinApi.CryptDestroyKey(hKey);
                    if (hProv != IntPtr.Zero)
                        WinApi.CryptReleaseContext(hProv, 0);
                }

                // return the decrypted data.
                return final;
            }

            /// <summary>
            /// Get an encryption key from the hash of the passphrase.
            /// </summary>
            /// <param name="hProv">Handle to service provider (encryption library).</param>
            /// <param name="passphrase">Passphrase to get hash for key from.</param>
            /// <param name="salt">Random bytes that Encrypt stores with the encrypted data.</param>
            /// <returns>Handle to crypt key.</returns>
            private static IntPtr GetCryptoKey(IntPtr hProv, string passphrase, byte[] salt)
            {
                IntPtr hHash = IntPtr.Zero;
                IntPtr hKey = IntPtr.Zero;

                try
                {
                    // create has handle using SHA-256.
                    if (!WinApi.CryptCreateHash(hProv, WinApi.CALG_SHA_256, IntPtr.Zero, 0, ref hHash))
                        Failed("CryptCreateHash");

                    // hash the passphrase, getting into the state that the crypto api thinks is ready for encrypt/decrypt.
                    // It is first stretched with the salt by PBKDF2 (UTF-8, HMAC-SHA256), so each
                    // guess at it costs KEY_ROUNDS rounds. The key depends only on the passphrase
                    // and the salt, which lets Decrypt reverse Encrypt.
                    byte[] arPassphrase;
                    using (Rfc2898DeriveBytes stretch = new Rfc2898DeriveBytes(passphrase, salt, KEY_ROUNDS, HashAlgorithmName.SHA256))
                        arPassphrase = stretch.GetBytes(32);
                    if (!WinApi.CryptHashData(hHash, arPassphrase, (uint)arPassphrase.Length, 0))
                        Failed("CryptHashData");

                    // get a 256-bit AES key, not exportable, from all the hashing we did.
                    if (!WinApi.CryptDeriveKey(hProv, WinApi.CALG_AES_256, hHash, WinApi.AES_256_KEY_LENGTH, ref hKey))
                        Failed("CryptDeriveKey");
                }
                finally
                {
                    // destroy the hash.
                    if (hHash != IntPtr.Zero)
                        WinApi.CryptDestroyHash(hHash);
                }

                // The caller owns this handle and must destroy it. Only the hash is freed here.
                return hKey;
            }

            /// <summary>
            /// Blow up if an error occurs using the crypto api.
            /// </summary>
            /// <param name="command">Crypto api command that failed.</param>
            private static void Failed(string command)
            {
                // Read before FormatMessage, which can replace the last-error value.
                uint error = WinApi.GetLastError();
                StringBuilder message = new StringBuilder(500);

                try
                {
                    // A non-zero FormatMessage result is not required. The catch only covers an
                    // exception from the call itself, such as a missing entry point.
                    WinApi.FormatMessage(WinApi.FORMAT_MESSAGE_FROM_SYSTEM, null, error, 0, message, 500, null);
                }
                catch
                {
                    message.Append("N/A.");
                }

                // Always throws, so each "if (!call) Failed(...)" stops the caller. Error 5, for
                // example, prints as "0x5".
                throw new SystemException(string.Format("{0} failed.\r\nLast error - 0x{1:x}.\r\nError message - {2}", command, error, message.ToString()));
            }

            /// <summary>
            /// Wrapper class that exposes WinCE's Crypto API (CoreDLL.dll).
            /// For function documentation, see http://msdn.microsoft.com/en-us/library/ms893717.aspx.
            /// </summary>
            private class WinApi
            {
                // CryptoGraphic creation bitwise masks.
                //
                // ALG_CLASS
                private const UInt32 ALG_CLASS_HASH = (4 << 13);
                /// <summary>
                /// Algorithm IDs are class | type | SID bits. Class 3 &lt;&lt; 13 is 0x6000, and
                /// hash class 4 &lt;&lt; 13 is 0x8000.
                /// </summary>
                private const UInt32 ALG_CLASS_DATA_ENCRYPT = (3 << 13);
                // ALG_TYPE
                private const UInt32 ALG_TYPE_ANY = (0);
                private const UInt32 ALG_TYPE_STREAM = (4 << 9);
                private const UInt32 ALG_TYPE_BLOCK = (3 << 9);
                // ALG_SID
                private const UInt32 ALG_SID_DES = (1);
                /// <summary>
                /// DES and RC4 share SID 1 and are told apart only by the type bits: CALG_DES is
                /// 0x6000 | 0x600 | 1 = 0x6601, and CALG_RC4 is 0x6000 | 0x800 | 1 = 0x6801.
                /// </summary>
                private const UInt32 ALG_SID_RC4 = (1);
                private const UInt32 ALG_SID_RC2 = (2);
                private const UInt32 ALG_SID_MD5 = (3);
                private const UInt32 ALG_SID_SHA_256 = (12);
                private const UInt32 ALG_SID_AES_256 = (16);

                // microsoft specific string for crypt provider.
                public const string MS_DEF_PROV = "Microsoft Base Cryptographic Provider v1.0";
                public const string MS_ENH_RSA_AES_PROV = "Microsoft Enhanced RSA and AES Cryptographic Provider";

                // crypt provider type.
                public const UInt32 PROV_RSA_FULL = 1;
                public const UInt32 PROV_RSA_AES = 24;

                // CryptAcquireContext flags.
                public const UInt32 CRYPT_VERIFYCONTEXT = 0xF0000000;

                // CryptGenKey flags.
                public const UInt32 CRYPT_EXPORTABLE = 0x00000001;
                // CryptDeriveKey flags: the key length in bits goes in the upper 16 bits.
                public const UInt32 AES_256_KEY_LENGTH = (256 << 16);

                /// <summary>
                /// Both names bind to coredll.dll, so crypto and error calls load from the same
                /// library.
                /// </summary>
                private const String CryptDll = "coredll.dll";
                private const String KernelDll = "coredll.dll";

                // crypto algorithm identifiers.
                public static readonly UInt32 CALG_MD5 = (ALG_CLASS_HASH | ALG_TYPE_ANY | ALG_SID_MD5);
                public static readonly UInt32 CALG_DES = (ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_BLOCK | ALG_SID_DES);
                /// <summary>
                /// With CALG_MD5 above at 0x8000 | 0 | 3 = 0x8003, CALG_RC2 works out to 0x6000 |
                /// 0x600 | 2 = 0x6602.
                /// </summary>
                public static readonly UInt32 CALG_RC2 = (ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_BLOCK | ALG_SID_RC2);
                public static readonly UInt32 CALG_RC4 = (ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_STREAM | ALG_SID_RC4);
                // 0x8000 | 0 | 12 = 0x800C and 0x6000 | 0x600 | 16 = 0x6610.
                public static readonly UInt32 CALG_SHA_256 = (ALG_CLASS_HASH | ALG_TYPE_ANY | ALG_SID_SHA_256);
                public static readonly UInt32 CALG_AES_256 = (ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_BLOCK | ALG_SID_AES_256);

                // flags for the FormatMessage api.
                public const UInt32 FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

                // import declarations for native functions.

                [DllImport(CryptDll)]
                public static extern bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, UInt32 dwProvType, UInt32 dwFlags);
                [DllImport(CryptDll)]
                public static extern bool CryptReleaseContext(IntPtr hProv, UInt32 dwFlags);

                [DllImport(CryptDll)]
                public static extern bool CryptDeriveKey(IntPtr hProv, UInt32 Algid, IntPtr hBaseData, UInt32 dwFlags, ref IntPtr phKey);
                
                [DllImport(CryptDll)]
                public static extern bool CryptCreateHash(IntPtr hProv, UInt32 Algid, IntPtr hKey, UInt32 dwFlags, ref IntPtr phHash);
                [DllImport(CryptDll)]
                public static extern bool CryptHashData(IntPtr hHash, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 2)] byte[] pbData, UInt32 dwDataLen, UInt32 dwFlags);

                [DllImport(CryptDll)]
                public static extern bool CryptEncrypt(IntPtr hKey, IntPtr hHash, [MarshalAs(UnmanagedType.Bool)] bool Final, UInt32 dwFlags, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 4)] byte[] pbData, ref UInt32 pdwDataLen, UInt32 dwBufLen);
                [DllImport(CryptDll)]
                public static extern bool CryptDecrypt(IntPtr hKey, IntPtr hHash, [MarshalAs(UnmanagedType.Bool)] bool Final, UInt32 dwFlags, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 4)] byte[] pbData, ref UInt32 pdwDataLen);

                [DllImport(CryptDll)]
                public static extern bool CryptDestroyHash(IntPtr hHash);
                [DllImport(CryptDll)]
                public static extern bool CryptDestroyKey(IntPtr hKey);

                [DllImport(KernelDll)]
                public static extern UInt32 GetLastError();
                [DllImport(KernelDll)]
                public static extern UInt32 FormatMessage(UInt32 dwFlags, string lpSource, UInt32 dwMessageId, UInt32 dwLanguageId, StringBuilder lpBuffer, UInt32 nSize, string[] Arguments);
            }
        }
	}
}
