using System;
using System.Collections;

namespace DalleRel
{
	/// <summary>
	/// MessageCollection is the Email messages container object for all of the
	/// Email messages that the program creates for watching and storing.
	/// </summary>
	public class MessageCollection : CollectionBase
	{
		public MessageCollection()
		{}

		// Container object used to hold raw mail message information.
		public class MessageData
		{
			// Our class members are defined here...
			private string m_strFrom;
			/// <summary>
			/// Holds a reference to the account object, not a copy, so later account edits show
			/// through here.
			/// </summary>
			private AccountCollection.AccountData m_Account;
			private string m_strSubject;
			private string m_strDate;
			private string m_strTo;
			private string m_strMessageBody;
			private string m_strMessageHeader;
			/// <summary>
			/// MessageHeader and MessageUIDL start null, unlike the other strings, which start
			/// empty.
			/// </summary>
			private string m_strMessageUIDL;
			private int    m_iMessageSize;
			private bool   m_bMarkToDelete;
			private bool   m_bMarkNew;

			// ------------------------------
			// constructor...
			public MessageData()
			{
				m_strMessageBody = "";
				m_strTo          = "";
				m_strDate        = "";
				m_strSubject     = "";
				m_strFrom        = "";
				m_bMarkToDelete  = false;
				// A new message starts flagged new and not marked for deletion.
				m_bMarkNew       = true;
			}
			// ------------------------------
			public string From
			{
				get {	return m_strFrom;	}
				set {	m_strFrom = value;	}
			}
			// ------------------------------
			public AccountCollection.AccountData Account
			{
				get {	return m_Account;	}
				set {	m_Account = value;	}
			}
			// ------------------------------
			public string Subject
			{
				get {	return m_strSubject;	}
				set {	m_strSubject = value;	}
			}
			// ------------------------------
			public string Date
			{
				get {	return m_strDate;	}
				set {	m_strDate = value;	}
			}
			// ------------------------------
			public string To
			{
				get {	return m_strTo;	}
				set {	m_strTo = value;	}
			}
			// ------------------------------
			public string MessageBody
			{
				get {	return m_strMessageBody;	}
				set {	m_strMessageBody = value;	}
			}
			// ------------------------------
			public string MessageHeader
			{
				get {	return m_strMessageHeader;	}
				set {	m_strMessageHeader = value;	}
			}
			// ------------------------------
			public string MessageUIDL
			{
				get {	return m_strMessageUIDL;	}
				set {	m_strMessageUIDL = value;	}
			}
			// ------------------------------
			public int MessageSize
			{
				get {	return m_iMessageSize;	}
				set {	m_iMessageSize = value;	}
			}
			// ------------------------------
			public bool FlagDelete
			{
				get {	return m_bMarkToDelete;	}
				set {	m_bMarkToDelete = value;	}
			}
			// ------------------------------
			public bool FlagNew
			{
				get { return m_bMarkNew; }
				set { m_bMarkNew = value; }
			}
		}

		// ------------------------------
		/// <summary>
		/// Opener for the List Collection.
		/// </summary>
		/// <param name="index">Integer value of the element index to retrieve.</param>
		public MessageData this[ int index ]
		{
			get
			{
				// Valid range is 0..Count-1. Outside it this throws IndexOutOfRangeException.
				if ( index > Count - 1 || index < 0 ) throw new System.IndexOutOfRangeException();
				return (MessageData)(List[index]);
			}
		}
		// ------------------------------
		/// <summary>
		/// Adds a new message to the messages collection.
		/// </summary>
		/// <param name="MsgData">The MessageData object containing the values to insert into the Email message list.</param>
		public void Add(MessageData MsgData) 
		{
			List.Add(MsgData);
		}
		// ------------------------------
		/// <summary>
		/// Remove a message from the messages collection.
		/// </summary>
		/// <param name="index">The index into the collection that we are going to remove.</param>
		public void Remove(int index) 
		{
			if ( index > Count - 1 || index < 0 ) throw new System.IndexOutOfRangeException();
			List.RemoveAt(index);
		}		
		// ------------------------------
		public void Copy(MessageCollection SourceCollection)
		{
			// Clearing comes first, so copying a collection onto itself leaves it empty.
			Clear();
			for(int i = 0; i < SourceCollection.Count; i++)
			{
				// The same MessageData objects are added, not copies, so flag changes show in both
				// collections.
				Add(SourceCollection[i]);
			}
		}
	}
}
