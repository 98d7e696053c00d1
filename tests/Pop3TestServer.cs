/*
 * Runs a minimal POP3 server on the loopback interface for the tests. A background thread accepts
 * connections and hands each one to its own thread, which answers commands line by line. A session
 * copies the shared mailbox at a correct PASS, holds its deletions locally and applies them to the
 * shared mailbox only at QUIT. Every received line is logged so tests can check what the client
 * sent, and Sessions counts connections still being served, so tests can see that a client closed
 * its socket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NorveNix.Tests
{
	/// <summary>
	/// A scripted POP3 server for the tests: 127.0.0.1 on a free port, one in-memory mailbox,
	/// answering USER, PASS, STAT, LIST, UIDL, TOP, DELE, NOOP, RSET and QUIT.
	/// </summary>
	class Pop3TestServer : IDisposable
	{
		/// <summary>
		/// Bound to port 0, so the system picks a free port, which Port reads back from the
		/// listener after Start.
		/// </summary>
		private readonly TcpListener m_Listener;
		/// <summary>
		/// Pairs of UIDL and message text, kept in order; a message's position plus one is its POP3
		/// message number.
		/// </summary>
		private readonly List<KeyValuePair<string, string>> m_Mailbox = new List<KeyValuePair<string, string>>();
		private readonly List<string> m_Commands = new List<string>();
		public readonly string Password = "secret";
		// The server closes the connection, with no answer, on this command.
		public string HangUpAt;
		private int m_iSessions;

		public Pop3TestServer()
		{
			m_Listener = new TcpListener(IPAddress.Loopback, 0);
			m_Listener.Start();
			Thread accept = new Thread(Accept);
			// Background threads, so neither the accept loop nor any session keeps the test
			// process running.
			accept.IsBackground = true;
			accept.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
		}

		/// <summary>
		/// Adds a message: header lines, a blank line and body lines, joined with CRLF.
		/// </summary>
		public void Add(string uidl, string text)
		{
			lock (m_Mailbox) m_Mailbox.Add(new KeyValuePair<string, string>(uidl, text));
		}

		public int Count
		{
			get { lock (m_Mailbox) return m_Mailbox.Count; }
		}

		/// <summary>
		/// Connections that neither side has closed yet
		/// </summary>
		public int Sessions
		{
			get { return m_iSessions; }
		}

		public bool Received(string command)
		{
			lock (m_Commands) return m_Commands.Contains(command);
		}

		public void Dispose()
		{
			// Stopping the listener makes AcceptTcpClient throw, which ends the accept loop;
			// sessions already running are not closed here.
			m_Listener.Stop();
		}

		private void Accept()
		{
			while (true)
			{
				TcpClient client;
				try { client = m_Listener.AcceptTcpClient(); }
				catch (SocketException) { return; }
				catch (ObjectDisposedException) { return; }
				Interlocked.Increment(ref m_iSessions);
				// The count drops only after Serve returns, and by then the using block has closed
				// the client.
				Thread session = new Thread(() => { Serve(client); Interlocked.Decrement(ref m_iSessions); });
				session.IsBackground = true;
				session.Start();
			}
		}

		private void Serve(TcpClient client)
		{
			using (client)
			{
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				Action<string> send = line =>
				{
					byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
					stream.Write(bytes, 0, bytes.Length);
				};
				// Null until a correct PASS. The copy fixes message numbers for the session, so
				// messages added later show up only in a later session.
				List<KeyValuePair<string, string>> box = null;
				HashSet<int> deleted = new HashSet<int>();
				send("+OK test server ready");
				string command;
				while ((command = reader.ReadLine()) != null)
				{
					lock (m_Commands) m_Commands.Add(command);
					// Checked after logging, so Received still reports the command that caused the
					// hang-up.
					if (command == HangUpAt)
						return;
					string[] words = command.Split(' ');
					string verb = words[0].ToUpperInvariant();
					// DELE 1 gives 1; a missing or non-numeric argument gives 0, which known
					// rejects.
					int number = words.Length > 1 && int.TryParse(words[1], out number) ? number : 0;
					bool known = box != null && number >= 1 && number <= box.Count && !deleted.Contains(number);
					// Any user name is accepted; only the password is checked.
					if (verb == "USER")
						send("+OK");
					else if (verb == "PASS" && words.Length > 1 && words[1] == Password)
					{
						lock (m_Mailbox) box = new List<KeyValuePair<string, string>>(m_Mailbox);
						send("+OK logged in");
					}
					else if (verb == "PASS")
						send("-ERR authentication failed");
					else if (verb == "QUIT")
					{
						// Deletions are committed only here, by removing the snapshot's pairs from
						// the shared mailbox. A session that ends any other way, or that sent RSET
						// first, leaves the mailbox unchanged.
						lock (m_Mailbox)
							foreach (int n in deleted)
								m_Mailbox.Remove(box[n - 1]);
						send("+OK bye");
						return;
					}
					else if (box == null)
						send("-ERR not logged in");
					else if (verb == "STAT")
					{
						int count = 0, size = 0;
						for (int i = 1; i <= box.Count; i++)
							if (!deleted.Contains(i)) { count++; size += box[i - 1].Value.Length; }
						send("+OK " + count + " " + size);
					}
					else if (verb == "LIST" || verb == "UIDL")
					{
						send("+OK");
						for (int i = 1; i <= box.Count; i++)
							if (!deleted.Contains(i))
								send(i + " " + (verb == "LIST" ? box[i - 1].Value.Length.ToString() : box[i - 1].Key));
						send(".");
					}
					else if (verb == "TOP" && known)
					{
						string text = box[number - 1].Value;
						// The first blank line splits header from body. The header goes out, then
						// an empty line, then at most the requested number of body lines.
						int split = text.IndexOf("\r\n\r\n");
						string[] body = text.Substring(split + 4).Split(new string[] { "\r\n" }, StringSplitOptions.None);
						send("+OK");
						send(text.Substring(0, split));
						send("");
						for (int i = 0; i < Math.Min(int.Parse(words[2]), body.Length); i++)
							send(body[i]);
						send(".");
					}
					else if (verb == "DELE" && known)
					{
						deleted.Add(number);
						send("+OK deleted");
					}
					else if (verb == "NOOP")
						send("+OK");
					else if (verb == "RSET")
					{
						deleted.Clear();
						send("+OK reset");
					}
					else
						send("-ERR");
				}
			}
		}

		/// <summary>
		/// A message with the given From, Subject and Date and numbered body lines
		/// </summary>
		public static string Message(string from, string subject, string date, int bodyLines)
		{
			string text = "From: " + from + "\r\nTo: tester@localhost\r\nSubject: " + subject + "\r\nDate: " + date + "\r\n";
			for (int i = 1; i <= bodyLines; i++)
				text += "\r\nBody line " + i;
			return text;
		}
	}
}
