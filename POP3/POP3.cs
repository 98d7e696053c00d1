using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Collections;

using DalleRel;

namespace POP3
{
	/// <summary>
	/// Holds all methods for POP3 transfer
	/// </summary>
	public class Engine
	{
		public enum ConnectionState : int
		{
			Disconnected   = 0,
			Authorization = 1,
			Transaction  = 2,
			Update      = 3,
		}

		private string CRLF= "\r\n";
		
		public Engine ()
		{	
			m_NewMessages	= new MessageCollection ( );
			m_OldUidl		= new ArrayList( );
			
			m_UidlList		= new ArrayList ();
			m_MsgSizeList	= new ArrayList ();
			m_MsgIDList		= new ArrayList ();
			m_SelectedUidlList = new ArrayList ();

			
			this.State = ConnectionState.Disconnected;

			m_bLastResultOk = true;
		}

		/// <summary>
		/// Runs on the finalizer thread and may send QUIT over a stream that is already being
		/// collected; Disconnect drops a QUIT that fails there, so nothing escapes this thread.
		/// </summary>
		~Engine ()
		{
			Disconnect ();
		}

		public AccountCollection.AccountData ServerData
		{
			get { return m_ServerData; }
			set { m_ServerData = value;}
		}
		
		public ConnectionState State
		{
			get { return m_State; }
			set { m_State = value; }
		}

		public int MessageCount
		{
			// Return number of elements in list
			get
			{
				// Counts the entries produced by the last LIST; 0 when nothing has been listed.
				if (m_MsgIDList.Count !=0)
					return m_MsgIDList.Count;
				else
					return 0;
			}
		}
		
		public int LastMessage
		{
			// Return number of last element in list
			get
			{
				// Returns the server number of the last listed message, not the count; e.g. after
				// deleting message 3 of 1..5 the count is 4 but this is still 5.
				if (m_MsgIDList.Count != 0)
					return Convert.ToInt32(m_MsgIDList[(m_MsgIDList.Count-1)].ToString());
				else
					return 0; // there are no messages in box
			}
		}

		// Property returns sum of messagelist size array
		public int MessageSize
		{
			get
			{
				int iTotalSize = 0;

				// Sizes are in bytes as reported by LIST; e.g. sizes 1200 and 800 give 2000.
				for (int i= 0; i < m_MsgSizeList.Count; i++)
				{
					iTotalSize += Convert.ToInt32(m_MsgSizeList[i]);
				}

				return iTotalSize;
			}
		}

		/// <summary>
		/// Returns real message number in MessageList 
		/// </summary>
		/// <param name="iMessageNo"> order number of message stored in box</param>
		/// <returns>number of message</returns>
		public int GetActualMessageNum(int iMessageNo)
		{
			// Index is a list position from 0, so it must stay below the list count, whatever
			// server numbers the positions hold.
			if (iMessageNo < 0 || iMessageNo >= MessageCount)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errInvalidMessageNumber, "Message number not valid"));

			return Convert.ToInt32(m_MsgIDList[iMessageNo].ToString());
		}

		public string GetMessageUIDL(int iMessageNo)
		{
			if (iMessageNo < 0 || iMessageNo >= MessageCount)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errInvalidMessageNumber, "Message number not valid"));

			return m_UidlList[iMessageNo].ToString();
		}

		/// <summary>
		/// Returns message size in bytes
		/// </summary>
		/// <param name="iMessageNo">order number of message stored in box</param>
		/// <returns>message size in bytes</returns>
		public int GetMessageSize(int iMessageNo)
		{
			if (iMessageNo < 0 || iMessageNo >= MessageCount)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errInvalidMessageNumber, "Message number not valid"));

			return Convert.ToInt32(m_MsgSizeList[iMessageNo].ToString());
		}

		/// <summary>
		/// Return real message number in MessageList
		/// </summary>
		/// <param name="strUIDL">unique id of message</param>
		/// <returns>number of message</returns>
		public int GetMessageIDFromUIDL(string strUIDL)
		{
			for (int i = 0; i < m_UidlList.Count; i++)
			{
				if (strUIDL == m_UidlList[i].ToString())
					return Convert.ToInt32(m_MsgIDList[i].ToString());
			}

			throw (new Pop3Exception(Pop3Exception.ErrorType.errInvalidMessageNumber, "Message UIDL not valid"));
		}

		public int GetArrayIDFromUIDL(string strUIDL)
		{
			for (int i = 0; i < m_UidlList.Count; i++)
			{
				if (strUIDL == m_UidlList[i].ToString())
					return i;
			}

			// -1 signals a UIDL not found, unlike GetMessageIDFromUIDL which throws.
			return -1;
		}

		// Commands methods
		private void cmdUSER ()
		{
			if (State != ConnectionState.Authorization)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errNotAuthorizationState, "Logon failed, server is not in authorization state"));

			if (ServerData.Username == "")
				throw (new Pop3Exception(Pop3Exception.ErrorType.errUsernameNotSet, "Logon failed, username empty"));

			SendCommand("USER " + ServerData.Username);

			// Receive response
			ReceiveSingleLineResponse();

		}

		private void cmdPASS ()
		{
			if (State != ConnectionState.Authorization)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errNotAuthorizationState, "Logon failed, server is not in authorization state"));

			if (ServerData.Password == "")
				throw (new Pop3Exception(Pop3Exception.ErrorType.errPasswordNotSet, "Logon failed, password empty"));

			SendCommand("PASS " + ServerData.Password);

			// Receive response
			ReceiveSingleLineResponse();

			// Only a successful PASS moves the session to Transaction; a failed USER is not
			// checked, so its error shows up as a PASS failure.
			if (m_bLastResultOk)
				State = ConnectionState.Transaction;
			else
				throw (new Pop3Exception(Pop3Exception.ErrorType.errLogonFailed, "Logon failed, could not identify user"));
		}
			
		/// <summary>
		/// Server response is read and thrown away
		/// </summary>
		private void cmdQUIT()
		{
			if (State == ConnectionState.Disconnected)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errDisconnectedState, "Already disconnected from server"));

			SendCommand("QUIT");

			//returns server response
			ReceiveSingleLineResponse();
		}

		// Retrieves list of available messages in mailbox
		private void cmdLIST()
		{
			if (State != ConnectionState.Transaction)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errNotTransationState, "Cannot execute LIST command, transaction state is needed"));

			SendCommand("LIST");

			string strResponse = ReceiveMultiLineResponse();

			if (m_bLastResultOk)
			{
				Parser.ParseListMultiple(strResponse, m_MsgIDList, m_MsgSizeList);
			}
			else
				throw (new Pop3Exception(Pop3Exception.ErrorType.errServerFailedToExecute, "Error during LIST execution on server"));
		}

		// Retrieves number and size of single message in mailbox
		// Returns size parameter of selected message
		private int cmdLIST(int iMessageNumber )
		{
			if (State != ConnectionState.Transaction)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errNotTransationState, "Cannot execute LIST command, transaction state is needed"));

			SendCommand("LIST " + iMessageNumber.ToString());

			string strResponse = ReceiveSingleLineResponse();

			if (!m_bLastResultOk)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errServerFailedToExecute, "Error during LIST execution on server"));
			
			return Parser.ParseListSingle(strResponse);
		}

		// Retrieves whole message from server
		// Returns complete message in Internet message format
		private  string cmdRETR(int iMessageNumber)
		{
			if (State != ConnectionState.Transaction)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errNotTransationState, "Cannot execute RETR command, transaction state is needed"));

			SendCommand("RETR " + iMessageNumber.ToString());

			string strResponse = ReceiveMultiLineResponse ();

			if (!m_bLastResultOk)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errServerFailedToExecute, "Error during RETR execution on server"));

			return strResponse;
		}

		// Retrieves TOP iMessageLines lines of message
		// Useful for preview
		// Returns headers and defined lines of message
		private  string cmdTOP(int iMessageNumber, int iMessageLines)
		{
			if (State != ConnectionState.Transaction)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errNotTransationState, "Cannot execute TOP command, transaction state is needed"));

			SendCommand("TOP " + iMessageNumber.ToString() + " " + iMessageLines.ToString());

			string strResponse = ReceiveMultiLineResponse ();

			if (!m_bLastResultOk)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errServerFailedToExecute, "Error during TOP execution on server"));

			return strResponse;
		}


		private  void cmdUIDL()
		{
			if (State != ConnectionState.Transaction)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errNotTransationState, "Cannot execute UIDL command, transaction state is needed"));

			SendCommand("UIDL");

			string strResponse = ReceiveMultiLineResponse ();

			if (m_bLastResultOk)
				Parser.ParseUIDLMultiple(strResponse, m_UidlList);
			else
				throw (new Pop3Exception(Pop3Exception.ErrorType.errServerFailedToExecute, "Parse error on UIDL response"));
		}

		private  string cmdUIDL(int iMessageNumber)
		{
			if (State != ConnectionState.Transaction)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errNotTransationState, "Cannot execute UIDL command, transaction state is needed"));

			SendCommand("UIDL " + iMessageNumber.ToString());

			string strResponse = ReceiveSingleLineResponse();

			if (m_bLastResultOk)
				return Parser.ParseUIDLSingle(strResponse);
			else
				throw (new Pop3Exception(Pop3Exception.ErrorType.errServerFailedToExecute, "Parse error on UIDL response"));
		}

		private Boolean cmdDELE(int iMessageNumber)
		{
			if (State != ConnectionState.Transaction)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errNotTransationState, "Cannot execute LIST command, transaction state is needed"));

			SendCommand("DELE " + iMessageNumber.ToString());

			// check the result
			ReceiveSingleLineResponse();

			// A "-ERR" reply returns false rather than throwing, so the caller decides whether a
			// refused delete is an error.
			return m_bLastResultOk;
		}

		public string NOOP()
		{
			string strResponse;

			// Outside Transaction this returns a status text instead of throwing, so callers
			// cannot tell it apart from a server reply by type alone.
			if (State != ConnectionState.Transaction)
				strResponse = "Connection state not = TRANSACTION";
			else
			{
				SendCommand("NOOP");
				strResponse = ReceiveSingleLineResponse();
			}

			return strResponse;
		}

		public string RSET()
		{
			string strResponse = "";

			if (State != ConnectionState.Transaction)
				strResponse = "Connection state not = TRANSACTION";
			else
			{
				SendCommand("RSET");
				strResponse = ReceiveSingleLineResponse();
			}

			return strResponse;
		}


		public string STAT()
		{
			string strResponse = "";

			if (State == ConnectionState.Transaction)
			{
				SendCommand("STAT");
				strResponse = ReceiveSingleLineResponse();
			}
				
			else
				strResponse = "Connection state not = TRANSACTION";

			return strResponse;
		}

		// Sends command to server
		private void SendCommand(string strCommand)
		{
			try
			{
				strCommand += CRLF;

				Byte[]   cSendBuffer;

				// Commands go out as ASCII, so non-ASCII characters in a user name or password are
				// sent as '?'.
				cSendBuffer = Encoding.ASCII.GetBytes (strCommand);

				// Send command through stream
				m_NetStrm.Write(cSendBuffer, 0, cSendBuffer.Length);
			}
			catch (Exception ex)
			{
				// Wraps any send failure, keeping the full exception text including its stack
				// trace.
				throw (new Pop3Exception (Pop3Exception.ErrorType.errSendCommand, ex.ToString()));
			}


		}

		// Receives single line response from host
		private string ReceiveSingleLineResponse()
		{
			try
			{
				 // StreamReader.ReadLine strips the line terminator and returns null at end of
				 // stream, that is when the server has closed the connection.
				 string strResponse = m_RdStrm.ReadLine();
				 if (strResponse == null)
					 throw (new Pop3Exception (Pop3Exception.ErrorType.errSingleLineResponse, "Connection closed by server"));

				 CheckResponse (strResponse);

				 return strResponse;
			}
			catch (IOException ex)
			{
				throw (new Pop3Exception (Pop3Exception.ErrorType.errSingleLineResponse, ex.ToString()));
			}
			catch (InvalidOperationException ex)
			{
				throw (new Pop3Exception (Pop3Exception.ErrorType.errSingleLineResponse, ex.ToString()));
			}
		}

		// receives multi line response
		private string ReceiveMultiLineResponse()
		{
			string strResponse = "";

			try
			{
				string strTempResponse = ReadLine(); // Save response
				CheckResponse (strTempResponse);
				
				// if response is "+OK"
				if (m_bLastResultOk)
				{
					// first response is "+OK"
					strResponse += strTempResponse;
					
					// Read until the response ends with \r\n.\r\n
				while (strResponse.EndsWith("\r\n.\r\n") != true)
						strResponse += ReadLine();

					// The whole message must be read before reading the next
					// server response, so the reader buffer is discarded here
					m_RdStrm.DiscardBufferedData();
				}
				else
				{
					strResponse = strTempResponse;
				}
					
				return strResponse;
			}
			catch (IOException ex)
			{
				throw (new Pop3Exception(Pop3Exception.ErrorType.errMultiLineResponse, ex.ToString()));
			}
			catch (InvalidOperationException ex)
			{
				throw (new Pop3Exception(Pop3Exception.ErrorType.errMultiLineResponse, ex.ToString()));
			}
			

		}


		// Read Line from NetworkStream
		public string ReadLine()
		{
			string strResponse = "";

			do
			{
				int iChar = m_RdStrm.Read();

				// Reads one character at a time so that no more than the current line is consumed;
				// the returned string keeps its line terminator, which ReceiveMultiLineResponse
				// relies on to detect the closing "\r\n.\r\n". A closed connection (-1) becomes an
				// IOException that the multi-line reader converts into errMultiLineResponse.
				if (iChar == -1)
					throw (new IOException("Connection closed by server"));

				strResponse += (char)iChar;
			}while (!strResponse.EndsWith("\n") && !strResponse.EndsWith("\r\n"));

			return strResponse;
			
		}

		/// <summary>
		/// Only an empty line or a leading "-" counts as failure; any other text, including
		/// something other than "+OK", sets the result flag to true. Every command reads this flag
		/// after its response, so it must be set before the caller checks it.
		/// </summary>
		private void CheckResponse(string strResponse)
		{
			if (strResponse == "")
			{
				m_bLastResultOk = false;
				return;
			}

			if (strResponse.StartsWith("-"))
			{
				m_bLastResultOk = false;
				return;
			}

			
			m_bLastResultOk = true;
		}

		/// <summary>
		/// Connects to server
		/// </summary>
		public void Connect()
		{
			try
			{
				m_Server = new TcpClient (ServerData.ServerName, ServerData.ServerPort);
				m_NetStrm = m_Server.GetStream();
				m_RdStrm  = new StreamReader(m_Server.GetStream());

				// The state is set before reading the greeting so that a failure leaves Disconnect
				// able to close the streams; any exception, including a failed greeting read, is
				// rewrapped as errConnectionFail with only the message text.
				State = ConnectionState.Authorization;

				ReceiveSingleLineResponse();
			}
			catch (Exception ex)
			{
				throw (new Pop3Exception (Pop3Exception.ErrorType.errConnectionFail, ex.Message));
			}

			return;
		}

		public void Disconnect()
		{
			// QUIT is sent only from Transaction; from Authorization the streams are closed
			// without it. A broken connection cannot take QUIT: the streams close all the same.
			if (State == ConnectionState.Transaction)
			{
				try
				{
					cmdQUIT();
				}
				catch (Pop3Exception)
				{
				}
			}

			if (State != ConnectionState.Disconnected)
			{
				m_NetStrm.Close();
				m_RdStrm.Close();

				State = ConnectionState.Disconnected;
			}

			return;
		}
		
		/// <summary>
		/// Logon to server
		/// </summary>
		public void Logon()
		{
			if (State != ConnectionState.Authorization)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errNotAuthorizationState, "Logon failed, server is not in authorization state"));

			cmdUSER ();
			cmdPASS ();
		}
		
		/// <summary>
		/// Retrieves the list of all messages on server
		/// </summary>
		public void ListMessagesOnServer()
		{
			// The lists are cleared first because the parsers append to them; the ID/size lists
			// come from LIST and the UIDL list from UIDL, and their positions are assumed to match
			// one to one.
			m_MsgIDList.Clear ();
			m_MsgSizeList.Clear ();
			m_UidlList.Clear ();

			cmdLIST ();
			cmdUIDL ();

			return;
		}

		/// <summary>
		/// Receives headers and the given number of lines of a message from server
		/// </summary>
		/// <param name="iMessageNum">Number of message on server</param>
		/// <param name="iNumOfLines">Specifies how many lines we will retrieve</param>
		/// <returns>server response holding the requested part of the message</returns>
		public string ReceiveMessage(int iMessageNum, int iNumOfLines)
		{
			// Here the argument is a server message number starting at 1, unlike the list-position
			// getters above.
			if (iMessageNum < 1 || iMessageNum > LastMessage)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errInvalidMessageNumber, "Message number not valid"));
			if (State != ConnectionState.Transaction)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errNotTransationState, "Receive failed, not in transaction state"));
			
			// retrieve headers and requested lines of message
			return cmdTOP (iMessageNum, iNumOfLines);

		}

		public Boolean DeleteMessage(string strUIDL)
		{
			// Throws errInvalidMessageNumber for an unknown UIDL before any state check, so an
			// unknown id is reported as a bad number even when disconnected.
			int iMessageNo = GetMessageIDFromUIDL (strUIDL);

			if (iMessageNo < 1 || iMessageNo > LastMessage)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errInvalidMessageNumber, "Message number not valid"));
			if (State != ConnectionState.Transaction)
				throw (new Pop3Exception(Pop3Exception.ErrorType.errNotTransationState, "Receive failed, not in transaction state"));

			if (cmdDELE (iMessageNo))
			{
				// Remove all values from lists
				int i = GetArrayIDFromUIDL (strUIDL);

				m_UidlList.RemoveAt(i);
				m_MsgIDList.RemoveAt(i);
				m_MsgSizeList.RemoveAt(i);

				return true;
			}

			return false;
		}

		public MessageCollection	m_NewMessages;
		public ArrayList	m_OldUidl;

		// Variables for TCP client
		private TcpClient		m_Server;
		private NetworkStream	m_NetStrm;
		private StreamReader	m_RdStrm;

		// UIDL List and size of each message
		private ArrayList		m_UidlList;
		private ArrayList		m_MsgIDList;
		private ArrayList		m_MsgSizeList;
		// Selected UIDL List
		private ArrayList		m_SelectedUidlList;
		
		private Boolean			m_bLastResultOk;
		
		private AccountCollection.AccountData	m_ServerData;
		private ConnectionState m_State;
	}

	/// <summary>
	/// Exception raised during POP3 transfer.
	/// </summary>
	public class Pop3Exception : Exception
	{
		// Error Messages which could occur during transfer
		public enum ErrorType : int
		{
			errUnknown = - 1,
			errResolveFailed = 0,
			errConnectionFail = 1,
			errSendCommand = 2,
			errSingleLineResponse = 3,
			errMultiLineResponse = 4,
			errServerFailedToExecute = 5,
			errNotTransationState = 6,
			errNotAuthorizationState = 7,
			errDisconnectedState = 8,
			errUsernameNotSet = 9,
			errPasswordNotSet = 10,
			errLogonFailed = 11,
			errParseMessageFailed = 12,
			errInvalidMessageNumber = 13
		}

		private string m_strErrorMessage;
		private ErrorType m_iErrorCode;

		public string ErrorMessage
		{
			get {return m_strErrorMessage;}
			set {m_strErrorMessage = value;}
		}
		
		public ErrorType ErrorCode
		{
			get {return m_iErrorCode;}
			set {m_iErrorCode = value;}
		}
        public Pop3Exception ()
		{
			ErrorCode = ErrorType.errUnknown;
			ErrorMessage = "Unknown Error";
		}

		public Pop3Exception (ErrorType iCode, string strMessage)
		{
			ErrorCode = iCode;
			ErrorMessage = strMessage;
		}

	}
}
