using System;
using DalleRel;
using AccountData = DalleRel.AccountCollection.AccountData;
using MessageData = DalleRel.MessageCollection.MessageData;
using System.Collections;
using System.Threading;

namespace POP3
{
	/// <summary>
	/// This class performs all the tasks relating to the POP3 protocol. It can receive messages, delete messages, etc.
	/// They are usually sent to delegates for the client to act upon them on the review. This makes the class asynchronous,
	/// following the event-driven paradigm for better performance and quicker update to the user interface.
	/// </summary>
	public class Manager
	{
		private int m_iQuickPreviewLines;
		private int m_iServerPreviewLines;
		private bool m_bHaltAllThreads;

		/// <summary>
		/// Sets the number of lines that may be seen in the mailboxmanager Review
		/// </summary>
		public int QuickPreviewLines
		{
			get {return m_iQuickPreviewLines;}
			set {m_iQuickPreviewLines = value;}
		}

		/// <summary>
		/// Sets the number of lines that may be seen in the server preview box
		/// </summary>
		public int ServerPreviewLines
		{
			get {return m_iServerPreviewLines;}
			set {m_iServerPreviewLines = value;}
		}

		/// <summary>
		/// Flag that states whether all threads should be stopped
		/// </summary>
		public bool HaltAllThreads {get {return m_bHaltAllThreads;}}

		/// <summary>
		/// Full manager delegate
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public delegate void ManagerEventHandler(object sender, ManagerEventArgs args);
		/// <summary>
		/// The object that sends the events to the client class
		/// </summary>
		public event ManagerEventHandler ManagerDispatch;
	
		/// <summary>
		/// Event args class - this bundles the event anrguments into one common class for all different events
		/// </summary>
		public class ManagerEventArgs: EventArgs
		{
			/// <summary>
			/// Event arg type enumerator
			/// </summary>
			public enum ArgType{CheckCompleted, CheckFailed, DeleteCompleted, DeleteFailed, ConnectionStatus, ConnectionProgress, MsgListInfo, ServerPreviewFinished, ServerPreviewFailed, ThreadKilled, AllThreadsStopped};
			private ArgType m_ArgType;
			private string m_strMessage;
			private AccountData m_Account;
			private MessageCollection m_MsgList;
			private ArrayList m_ReceivedOldMessages;
			private int m_iMessageCount;
			private int m_iNewMessageCount;
			private MessageData m_ServerPreviewMsg;

			/// <summary>
			/// Event argument type
			/// </summary>
			public ArgType Type {get {return m_ArgType;}}

			/// <summary>
			/// Message string to be sent back to the client
			/// </summary>
			public string Message {get {return m_strMessage;}set {m_strMessage = value;}}

			/// <summary>
			/// The account to which this event relates
			/// </summary>
			public AccountData Account {get {return m_Account;} set {m_Account = value;}}

			/// <summary>
			/// List of new, unique messages for the client
			/// </summary>
			public MessageCollection NewMessages {get {return m_MsgList;} set {m_MsgList = value;}}

			/// <summary>
			/// List of received old messages
			/// </summary>
			public ArrayList ReceivedOldMessages {get {return m_ReceivedOldMessages;} set {m_ReceivedOldMessages = value;}}

			/// <summary>
			/// The total count of messages received so far
			/// </summary>
			public int MessageCount {get {return m_iMessageCount;} set {m_iMessageCount = value;}}

			/// <summary>
			/// Count of new messages received so far
			/// </summary>
			public int NewMessageCount {get {return m_iNewMessageCount;} set {m_iNewMessageCount = value;}}

			/// <summary>
			/// Sets the detailed preview of the message in the server message box
			/// </summary>
			public MessageData ServerPreviewMsg {get {return m_ServerPreviewMsg;} set {m_ServerPreviewMsg = value;}}
	
			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="argType"></param>
			public ManagerEventArgs(ArgType argType)
			{
				m_ArgType = argType;
			}
		}
	
		/// <summary>
		/// Constructor
		/// </summary>
		public Manager()
		{

		}

		/// <summary>
		/// Events are raised on the worker threads, not on the caller's thread. A handler that
		/// touches the UI must marshal the call itself.
		/// </summary>
		protected virtual void OnManagerNotify(ManagerEventArgs e)
		{
			if (ManagerDispatch != null)
				ManagerDispatch(this, e);
		}

		/// <summary>
		/// Creates a UIDL list from previously received messages for the given account
		/// </summary>
		/// <param name="Account"></param>
		/// <param name="OldMessages"></param>
		/// <returns></returns>
		public static ArrayList CreateOldMessageUIDLList(AccountData Account, MessageCollection OldMessages)
		{
			ArrayList UIDLList = new ArrayList();
			for (int i = 0; i < OldMessages.Count; i++)
			{
				if (OldMessages[i].Account.AccountID == Account.AccountID)
				{
					UIDLList.Add(OldMessages[i].MessageUIDL);
				}
			}
			return UIDLList;
		}

		/// <summary>
		/// Changes messages flagged as new to old for the given account
		/// </summary>
		/// <param name="msgs"></param>
		/// <param name="ad"></param>
		public static void MarkSingleAccountOld(MessageCollection msgs, AccountData ad)
		{
			for (int i = 0; i < msgs.Count; i++)
			{
				if (msgs[i].Account.AccountID == ad.AccountID)
				{
					msgs[i].FlagNew = false;
				}
			}
		}

		/// <summary>
		/// Checks an account for new messages
		/// </summary>
		/// <param name="AccountToCheck">Account that will be checked against new messages</param>
		/// <param name="OldMessageList">List of old messages to test against</param>
		public void CheckAccount(AccountData AccountToCheck, ArrayList OldMessageList)
		{
			// Disabled accounts start no thread. AccessInProgress is reset here so that
			// StopAllThreaded is not left waiting on them.
			if (AccountToCheck.Enabled == false)
			{
				AccountToCheck.AccessInProgress = false;
				return;
			}

			CheckThreaded performer = new CheckThreaded(AccountToCheck, OldMessageList);
			performer.StartThread(this);
		}

		/// <summary>
		/// Deletes messages from the list on the given server and checks for new messages
		/// </summary>
		/// <param name="AccountToCheck"></param>
		/// <param name="OldMessageList"></param>
		/// <param name="MsgsToDelete"></param>
		public void DeleteAccountMessages(AccountData AccountToCheck, ArrayList OldMessageList, ArrayList MsgsToDelete)
		{
			DeleteThreaded performer = new DeleteThreaded(AccountToCheck, OldMessageList, MsgsToDelete);
			performer.StartThread(this);
		}

		/// <summary>
		/// Preview the message that has already been received, on the server connection in the server preview box
		/// </summary>
		/// <param name="AccountToCheck"></param>
		/// <param name="msgToPreview"></param>
		public void ServerMessagePreview(AccountData AccountToCheck, MessageCollection.MessageData msgToPreview)
		{
			ServerPreviewThreaded performer = new ServerPreviewThreaded(AccountToCheck, msgToPreview);
			performer.StartThread(this);
		}

		/// <summary>
		/// Stops all main mailboxmanager threads
		/// </summary>
		/// <param name="AllAccounts"></param>
		public void StopAllThreads(AccountCollection AllAccounts)
		{
			// The flag is set before the waiting thread starts. Workers poll it between messages
			// and disconnect, sending ThreadKilled. It is never cleared, so later checks stop at
			// their first poll.
			m_bHaltAllThreads = true;
			StopAllThreaded performer = new StopAllThreaded(AllAccounts);
			performer.StartThread(this);
		}

		/// <summary>
		/// POP3 Communication threaded checker class
		/// </summary>
		public class CheckThreaded
		{
			public bool m_bThreadFinished;

			private AccountCollection.AccountData m_Account;
			private System.Threading.Thread m_Thread;
			private Manager m_Manager;
			private ArrayList m_OldMsgList;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="Account">Account to check</param>
			/// <param name="OldMsgList">List of ald messages to check against</param>
			public CheckThreaded(AccountCollection.AccountData Account, ArrayList OldMsgList)
			{
				m_bThreadFinished = false;
				m_Account = Account;
				m_OldMsgList = OldMsgList;
			}
		
			/// <summary>
			/// Starts the thread's work
			/// </summary>
			/// <param name="manager">Pass the manager object</param>
			public void StartThread(Manager manager)
			{
				m_Manager = manager;
				m_Thread = new Thread( new ThreadStart(WorkerThread));
				m_Thread.Start();
			}
	
			/// <summary>
			/// Thread worker method
			/// </summary>
			public void WorkerThread()
			{
				Engine engine = new Engine();
				try
				{
						Parser parser = new Parser();

						engine.ServerData = m_Account;
				
						SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Connecting");
						engine.Connect();
						SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Logging in");
						engine.Logon();
						SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Message list");
						engine.ListMessagesOnServer();
						SendNotification(ManagerEventArgs.ArgType.MsgListInfo, engine.MessageCount, CountNewMessages(engine));
				
						SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Retrieve");

						//first pass to eliminate old messages
						for (int iCounter = 0; iCounter < engine.MessageCount; iCounter++)
						{
							if (m_Manager.HaltAllThreads)
							{
								engine.Disconnect();
								SendNotification(ManagerEventArgs.ArgType.ThreadKilled, "");
								return;
							}
							// The position in the server listing and the protocol message number
							// are separate values. RETR needs the actual number, while size and
							// UIDL are read by position.
							int iActualID = engine.GetActualMessageNum(iCounter);
							string strUIDL = engine.GetMessageUIDL(iCounter);

							// Only messages whose UIDL is absent from the old list are downloaded,
							// and only QuickPreviewLines lines of each. Old UIDLs are collected so
							// the client can tell which stored messages are still on the server.
							if (IsNewMessage(strUIDL))
							{
								MessageCollection.MessageData msgData;
								msgData = parser.ParseMessage(engine.ReceiveMessage(iActualID, m_Manager.QuickPreviewLines));
								msgData.Account = engine.ServerData;
								msgData.MessageSize = engine.GetMessageSize(iCounter);
								msgData.MessageUIDL = engine.GetMessageUIDL(iCounter);
								engine.m_NewMessages.Add(msgData);
								SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Retr [" + iActualID.ToString() + "]");
							}
							else
							{
								engine.m_OldUidl.Add(strUIDL);
								SendNotification(ManagerEventArgs.ArgType.ConnectionProgress, "Retrieved message No:" + iActualID.ToString() + "is old, skipped");
							}
						}
						SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Idle");
				
						engine.Disconnect();

						SendNotification(engine.m_NewMessages, engine.m_OldUidl);
				}
				catch (Pop3Exception excp)
				{
					SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Error");
					SendNotification(ManagerEventArgs.ArgType.CheckFailed, excp.ErrorMessage);
				}
				finally
				{
					// The finished flag is set and the engine disconnected on every exit path,
					// including the halt return and an error.
					m_bThreadFinished = true;
					engine.Disconnect();
				}
			}

			private bool IsNewMessage(string strUIDL)
			{
				for (int i = 0; i < m_OldMsgList.Count; i++)
				{
					if (m_OldMsgList[i].ToString() == strUIDL)
						return false;
				}
				return true;
			}

			/// <summary>
			/// This is the same test as IsNewMessage applied to every listed message, giving the
			/// count for MsgListInfo before any download. The cost is O(listed × old).
			/// </summary>
			private int CountNewMessages(Engine engine)
			{
				int iNewCounter = 0;
				for (int i = 0; i < engine.MessageCount; i++)
				{
					bool bNewMessage = true;
					for (int l = 0; l < m_OldMsgList.Count; l++)
					{
						if (engine.GetMessageUIDL(i) == m_OldMsgList[l].ToString())
						{
							bNewMessage = false;
							break;
						}
					}
					if (bNewMessage)
					{
						iNewCounter++;
					}
				}
				return iNewCounter;
			}
	
			private void SendNotification(ManagerEventArgs.ArgType argType, string strMessage)
			{
				ManagerEventArgs args = new ManagerEventArgs(argType);
				args.Message = strMessage;
				args.Account = m_Account;
				m_Manager.OnManagerNotify(args);
			}

			private void SendNotification(ManagerEventArgs.ArgType argType, int iMessageCount, int iNewMessageCount)
			{
				ManagerEventArgs args = new ManagerEventArgs(argType);
				args.MessageCount = iMessageCount;
				args.NewMessageCount = iNewMessageCount;
				args.Account = m_Account;
				m_Manager.OnManagerNotify(args);
			}

			private void SendNotification(MessageCollection newMessages, ArrayList ReceivedOldUidls)
			{
				ManagerEventArgs args = new ManagerEventArgs(ManagerEventArgs.ArgType.CheckCompleted);
				args.NewMessages = newMessages;
				args.ReceivedOldMessages = ReceivedOldUidls;
				args.Account = m_Account;
				m_Manager.OnManagerNotify(args);
			}
		}
		/// <summary>
		/// POP3 Communication Threaded Deleter Class
		/// </summary>
		public class DeleteThreaded
		{
			public bool m_bThreadFinished;

			private AccountData m_Account;
			private System.Threading.Thread m_Thread;
			private Manager m_Manager;
			private ArrayList m_OldMsgList;
			private ArrayList m_MsgsToDelete;
			private ArrayList m_DeletedMessages;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="Account">Account to delete from</param>
			/// <param name="OldMsgList">List of old messages to check against</param>
			/// <param name="MsgToDelete">List of messages to delete</param>
			public DeleteThreaded(AccountData Account, ArrayList OldMsgList, ArrayList MsgToDelete)
			{
				m_bThreadFinished = false;
				m_Account = Account;
				m_OldMsgList = OldMsgList;
				m_MsgsToDelete = MsgToDelete;
				m_DeletedMessages = new ArrayList();
			}
		
			/// <summary>
			/// Starts thread's job
			/// </summary>
			/// <param name="manager">Pass the manager object</param>
			public void StartThread(Manager manager)
			{
				m_Manager = manager;
				m_Thread = new Thread( new ThreadStart(WorkerThread));
				m_Thread.Start();
			}
	
			/// <summary>
			/// Thread's worker method
			/// </summary>
			public void WorkerThread()
			{
				Engine engine = new Engine();
				try
				{
					Parser parser = new Parser();

					engine.ServerData = m_Account;
				
					SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Connecting");
					engine.Connect();
					SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Logging in");
					engine.Logon();
					SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Message list");
					engine.ListMessagesOnServer();
					for (int i = 0; i < m_MsgsToDelete.Count; i++)
					{

						if (m_Manager.HaltAllThreads)
						{
							engine.Disconnect();
							SendNotification(ManagerEventArgs.ArgType.ThreadKilled, "");
							return;
						}
						string strUIDLToDelete = m_MsgsToDelete[i].ToString();
						// The id is looked up before the delete and is used only in the status
						// text.
						int iActualId = engine.GetMessageIDFromUIDL(strUIDLToDelete);
						// Only UIDLs the server reports as deleted are recorded. A failed delete
						// still lets the remaining deletes and the recheck proceed.
						if (engine.DeleteMessage(strUIDLToDelete))
						{
							SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Delete [" + iActualId.ToString() + "]");
							m_DeletedMessages.Add(strUIDLToDelete);
						}
						else
						{
							SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "ErrorDelete [" + iActualId.ToString() + "]");
						}
					}
					// The new count is computed after the deletions, from the listing read before
					// them, less the entries that DeleteMessage removed. The following retrieval
					// loop also uses that listing.
					SendNotification(ManagerEventArgs.ArgType.MsgListInfo, engine.MessageCount, CountNewMessages(engine));
					//first pass to eliminate old messages
					for (int iCounter = 0; iCounter < engine.MessageCount; iCounter++)
					{	
						if (m_Manager.HaltAllThreads)
						{
							engine.Disconnect();
							SendNotification(ManagerEventArgs.ArgType.ThreadKilled, "");
							return;
						}
						int iActualID = engine.GetActualMessageNum(iCounter);
						string strUIDL = engine.GetMessageUIDL(iCounter);

						if (IsNewMessage(strUIDL))
						{
							MessageCollection.MessageData msgData;
							msgData = parser.ParseMessage(engine.ReceiveMessage(iActualID, m_Manager.QuickPreviewLines));
							msgData.Account = engine.ServerData;
							msgData.MessageSize = engine.GetMessageSize(iCounter);
							msgData.MessageUIDL = engine.GetMessageUIDL(iCounter);
							engine.m_NewMessages.Add(msgData);
							SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Retr [" + (iCounter + 1).ToString() + "]");
						}
						else
						{
							engine.m_OldUidl.Add(strUIDL);
							SendNotification(ManagerEventArgs.ArgType.ConnectionProgress, "Retrieved message No:" + (iCounter + 1).ToString() + "is old, skipped");
						}
					}
					if (m_Account.Enabled == true)
						SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Idle");
					else
						SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Disabled");
				
					SendNotification(engine.m_NewMessages, engine.m_OldUidl);

				}
				catch (Pop3Exception excp)
				{
					SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Error");
					SendNotification(ManagerEventArgs.ArgType.DeleteFailed, excp.ErrorMessage);
				}
				finally
				{
					m_bThreadFinished = true;
					// The disconnect runs on every path here, so a halt or a successful run
					// disconnects twice. This relies on Disconnect tolerating a repeated call.
					engine.Disconnect();
				}
			}

			private bool IsNewMessage(string strUIDL)
			{
				for (int i = 0; i < m_OldMsgList.Count; i++)
				{
					if (m_OldMsgList[i].ToString() == strUIDL)
						return false;
				}
				return true;
			}

			private int CountNewMessages(Engine engine)
			{
				int iNewCounter = 0;
				for (int i = 0; i < engine.MessageCount; i++)
				{
					bool bNewMessage = true;
					for (int l = 0; l < m_OldMsgList.Count; l++)
					{
						if (engine.GetMessageUIDL(i) == m_OldMsgList[l].ToString())
						{
							bNewMessage = false;
							break;
						}
					}
					if (bNewMessage)
					{
						iNewCounter++;
					}
				}
				return iNewCounter;
			}
	
			private void SendNotification(ManagerEventArgs.ArgType argType, string strMessage)
			{
				ManagerEventArgs args = new ManagerEventArgs(argType);
				args.Message = strMessage;
				args.Account = m_Account;
				m_Manager.OnManagerNotify(args);
			}
			private void SendNotification(ManagerEventArgs.ArgType argType, int iMessageCount, int iNewMessageCount)
			{
				ManagerEventArgs args = new ManagerEventArgs(argType);
				args.MessageCount = iMessageCount;
				args.NewMessageCount = iNewMessageCount;
				args.Account = m_Account;
				m_Manager.OnManagerNotify(args);
			}
	
			private void SendNotification(MessageCollection newMessages, ArrayList ReceivedOldUidls)
			{
				ManagerEventArgs args = new ManagerEventArgs(ManagerEventArgs.ArgType.CheckCompleted);
				args.NewMessages = newMessages;
				args.ReceivedOldMessages = ReceivedOldUidls;
				args.Account = m_Account;
				m_Manager.OnManagerNotify(args);
			}
		}
		/// <summary>
		/// POP3 Communication Threaded Previewer Class
		/// </summary>
		public class ServerPreviewThreaded
		{
			public bool m_bThreadFinished;

			private AccountData m_Account;
			private System.Threading.Thread m_Thread;
			private Manager m_Manager;
			private MessageCollection.MessageData m_MessageToPreview;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="Account">Account to preview from</param>
			/// <param name="MessageToPreview">Message to preview</param>
			public ServerPreviewThreaded(AccountData Account, MessageCollection.MessageData MessageToPreview)
			{
				m_bThreadFinished = false;
				m_Account = Account;
				m_MessageToPreview = MessageToPreview;
			}
		
			/// <summary>
			/// Starts the thread's job
			/// </summary>
			/// <param name="manager">Pass the manager object</param>
			public void StartThread(Manager manager)
			{
				m_Manager = manager;
				m_Thread = new Thread( new ThreadStart(WorkerThread));
				m_Thread.Start();
			}
	
			/// <summary>
			/// Thread's worker method
			/// </summary>
			public void WorkerThread()
			{
				Engine engine = new Engine();
				try
				{
					Parser parser = new Parser();

					engine.ServerData = m_Account;
				
					SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Connecting");
					engine.Connect();
					SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Logging in");
					engine.Logon();
					SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Message list");
					engine.ListMessagesOnServer();
					// The halt is checked only once, before the single retrieval.
					if (m_Manager.HaltAllThreads)
					{
						engine.Disconnect();
						SendNotification(ManagerEventArgs.ArgType.ThreadKilled, "");
						return;
					}
					// The stored UIDL is mapped to the current message number, because numbers can
					// shift between sessions.
					int iMessageId = engine.GetMessageIDFromUIDL(m_MessageToPreview.MessageUIDL);
					SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Retr [" + iMessageId.ToString() + "]");
					// ServerPreviewLines usually asks for more lines than the quick preview did.
					// The result carries no account, size or UIDL, only the parsed header, body
					// and fields.
					MessageCollection.MessageData newMd = parser.ParseMessage(engine.ReceiveMessage(iMessageId, m_Manager.ServerPreviewLines));
					if (m_Account.Enabled == true)
						SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Idle");
					else
						SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Disabled");
				
					engine.Disconnect();

					SendNotification(engine.m_NewMessages, newMd);
				}
				catch (Pop3Exception excp)
				{
					SendNotification(ManagerEventArgs.ArgType.ConnectionStatus, "Error");
					SendNotification(ManagerEventArgs.ArgType.ServerPreviewFailed, excp.ErrorMessage);
				}
				finally
				{
					m_bThreadFinished = true;
					// Disconnects on the error paths too; a repeated disconnect does nothing.
					engine.Disconnect();
				}
			}
	
			private void SendNotification(ManagerEventArgs.ArgType argType, string strMessage)
			{
				ManagerEventArgs args = new ManagerEventArgs(argType);
				args.Message = strMessage;
				args.Account = m_Account;
				m_Manager.OnManagerNotify(args);
			}

			private void SendNotification(MessageCollection newMessages, MessageCollection.MessageData md)
			{
				ManagerEventArgs args = new ManagerEventArgs(ManagerEventArgs.ArgType.ServerPreviewFinished);
				args.ServerPreviewMsg = md;
				args.Account = m_Account;
				m_Manager.OnManagerNotify(args);
			}

		}
	
		/// <summary>
		/// Class that wait for all working threads to stop
		/// </summary>
		public class StopAllThreaded
		{
			private AccountCollection m_Accounts;
			private System.Threading.Thread m_Thread;
			private Manager m_Manager;
	
			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="Accounts"></param>
			public StopAllThreaded(AccountCollection Accounts)
			{
				m_Accounts = Accounts;
			}
		
			/// <summary>
			/// Starts the thread's work
			/// </summary>
			/// <param name="manager">Pass the manager object</param>
			public void StartThread(Manager manager)
			{
				m_Manager = manager;
				m_Thread = new Thread( new ThreadStart(WorkerThread));
				m_Thread.Start();
			}
	
			/// <summary>
			/// Thread worker method
			/// </summary>
			public void WorkerThread()
			{
				// This polls the accounts once a second until none reports AccessInProgress, then
				// raises AllThreadsStopped once. The flag is not changed by any code in this
				// class, so the client must clear it or this thread never ends.
				do
				{
					bool bBreakFlag = false;
					for (int iCounter = 0; iCounter < m_Accounts.Count; iCounter++)
					{
						if (m_Accounts[iCounter].AccessInProgress == true)
						{
							bBreakFlag = true;
							break;
						}
					}
					if (bBreakFlag == false)
					{
						Manager.ManagerEventArgs args = new Manager.ManagerEventArgs(Manager.ManagerEventArgs.ArgType.AllThreadsStopped);
						m_Manager.OnManagerNotify(args);
						break;
					}
					//keep waiting
					Thread.Sleep(1000);
				}
				while (true);
			}
		}
	}
}
