/*
 * Turns raw POP3 server replies into message data. ParseMessage splits a retrieved message into
 * lines and passes each line to ExtractHeaderInfo to pick out From, To, Subject and Date. It then
 * cuts the text into header and body at the first blank line after the first line. The static LIST
 * and UIDL helpers read either a single "+" reply or a multi-line listing, skipping its "+" and
 * "." lines. Every line splitter stops at the first empty line, so only text before a blank line
 * is examined. ParseFromData and ParseTimeData shorten the From and Date values, and fall back to
 * the input or a fixed zero string when the text does not fit.
 */
using System;
using System.Collections;
using DalleRel;

namespace POP3
{
	/// <summary>
	/// Parser that extracts values as they are required from messages and list responses
	/// </summary>
	public class Parser
	{
		/// <summary>
		/// Message header info
		/// </summary>
		public enum HeaderDataType{hdtSubject, hdtFrom, hdtTo, hdtDate};

		/// <summary>
		/// Dissects a message to its component parts, depending on what is requested. It is a performance-intensive task
		/// </summary>
		/// <param name="strHeaderLine">Splitted message of a single line</param>
		/// <param name="RequestedType">Type of requested value</param>
		/// <returns>Value of the requested message element, or null depending on whether or not it was present</returns>
		public string ExtractHeaderInfo(string strHeaderLine, HeaderDataType RequestedType)
		{
			// Null means no match. A line shorter than the tested prefix makes Substring throw;
			// that is caught below and leaves null, so short or empty lines are simply no match.
			string strRetval = null;
			try
			{
				switch (RequestedType)
				{
					case HeaderDataType.hdtFrom:
						// The prefix test ignores case through ToUpper. The whole line is kept
						// here, and the prefix is removed in the second switch.
						if (strHeaderLine.Substring(0, 5).ToUpper() == "FROM:")
							strRetval = strHeaderLine;
						break;
					case HeaderDataType.hdtTo:
						if (strHeaderLine.Substring(0, 3).ToUpper() == "TO:")
							strRetval = strHeaderLine;
						break;
					case HeaderDataType.hdtSubject:
						if (strHeaderLine.Substring(0, 8).ToUpper() == "SUBJECT:")
							strRetval = strHeaderLine;
						break;
					case HeaderDataType.hdtDate:
						if (strHeaderLine.Substring(0, 5).ToUpper() == "DATE:")
							strRetval = strHeaderLine;
						break;
				}
			}
			catch (ArgumentOutOfRangeException)
			{}

			if (strRetval == null)
				return strRetval;

			// These prefix lengths must equal those tested above: 5 for FROM: and DATE:, 3 for
			// TO:, 8 for SUBJECT:. To and Subject keep any space after the colon, so "Subject: Hi"
			// gives " Hi".
			switch (RequestedType)
			{
				case HeaderDataType.hdtFrom:
					strRetval = ParseFromData(strRetval.Substring(5));
					break;
				case HeaderDataType.hdtDate:
					strRetval = ParseTimeData(strRetval.Substring(5));
					break;
				case HeaderDataType.hdtTo:
					strRetval = strRetval.Substring(3);
					break;
				case HeaderDataType.hdtSubject:
					strRetval = strRetval.Substring(8);
					break;
			}
			return strRetval;
		}
		
		/// <summary>
		/// Parses buffered response after RETR command into lines
		/// </summary>
		/// <param name="strBuffer">The recived buffer</param>
		/// <returns></returns>
		private ArrayList ParseBufferToStrings(string strBuffer)
		{
			ArrayList lines = new ArrayList();
			while (true)
			{
				int iIndex = strBuffer.IndexOf("\r\n");
				// An index of 0 is an empty line, so splitting ends at the first blank line or
				// when no CRLF remains, and text after the last CRLF is never added. For
				// "+OK\r\nSubject: x\r\n\r\nHi" the lines are "+OK" and "Subject: x".
				if (iIndex < 1)
					break;
				string strLine = strBuffer.Substring(0, iIndex);
				strBuffer = strBuffer.Substring(iIndex + 2);
				lines.Add(strLine);
			}
			return lines;
		}

		/// <summary>
		/// Parses message into Message Data class
		/// </summary>
		/// <param name="strMessage"></param>
		/// <returns></returns>
		public MessageCollection.MessageData ParseMessage(string strMessage)
		{
			MessageCollection.MessageData tmpData = new MessageCollection.MessageData();
			ArrayList lines = ParseBufferToStrings(strMessage);
			for (int i = 0; i < lines.Count; i++)
			{
				string strReply = null;
				string strSource = lines[i].ToString();
				// All four header types are tried on every line, so a later matching line
				// overwrites an earlier value.
				if ((strReply = ExtractHeaderInfo(strSource, HeaderDataType.hdtFrom)) != null)
				{
					tmpData.From = strReply;
				}
				if ((strReply = ExtractHeaderInfo(strSource, HeaderDataType.hdtTo)) != null)
				{
					tmpData.To = strReply;
				}
				if ((strReply = ExtractHeaderInfo(strSource, HeaderDataType.hdtSubject)) != null)
				{
					tmpData.Subject = strReply;
				}
				if ((strReply = ExtractHeaderInfo(strSource, HeaderDataType.hdtDate)) != null)
				{
					tmpData.Date = strReply;
				}
			}
			// The header starts after the first line. With no CRLF, IndexOf gives -1 and the
			// position becomes 1, clamped to 0 for an empty message.
			int iFirstHeaderPos = strMessage.IndexOf("\r\n") + 2;
			if (iFirstHeaderPos > strMessage.Length)
				iFirstHeaderPos = strMessage.Length;
			int iBodyStartpos = strMessage.IndexOf("\r\n\r\n", iFirstHeaderPos);
			if (iBodyStartpos == -1)
			{
				// This pass scans from the start for a CRLF followed by another CRLF. It gives -1
				// when none exists or when one lies too near the end; a hit before the header
				// start is raised to it below.
				int lastlineFeedPos = -1;
				do
				{
					lastlineFeedPos = strMessage.IndexOf("\r\n", lastlineFeedPos + 1);
					if (lastlineFeedPos == -1 || lastlineFeedPos + 3 >= strMessage.Length)
					{
						lastlineFeedPos = -1;
						break;
					}
				} while (strMessage[lastlineFeedPos + 2] != '\r' || strMessage[lastlineFeedPos + 3] != '\n');
				iBodyStartpos = lastlineFeedPos;
			}
			// With no blank line, the header is empty and the body is everything after the first
			// line. For "+OK\r\nSubject: x\r\n\r\nHi" the header is "Subject: x" (positions 5 to
			// 15) and the body is "\r\n\r\nHi", with the blank line kept.
			if (iBodyStartpos < iFirstHeaderPos)
				iBodyStartpos = iFirstHeaderPos;
			tmpData.MessageHeader = strMessage.Substring(iFirstHeaderPos, iBodyStartpos - iFirstHeaderPos);
			tmpData.MessageBody = strMessage.Substring(iBodyStartpos);
			return tmpData;
		}

		/// <summary>
		/// Parses LIST response if a single message is requested
		/// </summary>
		/// <param name="strResponse"></param>
		/// <returns></returns>
		public static int ParseListSingle(string strResponse)
		{
			string strRes = strResponse;
			// A reply starting with "+" loses its first four characters, so "+OK 2 320" becomes "2
			// 320". The text after the first space is then converted, giving 320. With no space
			// the whole remainder is converted, and non-numeric text throws FormatException.
			if (strRes.StartsWith("+") && strRes.Length >= 4)
			{
				strRes = strRes.Substring(4);
			}

			int iEndI = strRes.IndexOf(" ");

			return Convert.ToInt32(strRes.Substring(iEndI + 1));
		}

		/// <summary>
		/// Parses LIST response if more messages are being requested
		/// </summary>
		/// <param name="strResponse"></param>
		/// <param name="msgList"></param>
		/// <param name="sizeList"></param>
		public static void ParseListMultiple(string strResponse, ArrayList msgList, ArrayList sizeList)
		{
			// Both lists are cleared and filled in step, so index i in msgList and sizeList
			// describes the same message, both kept as strings: "1 120" adds "1" and "120". Lines
			// without a space are skipped.
			msgList.Clear();
			sizeList.Clear();
			//break it up to chunks in buffer
			ArrayList lines = new ArrayList();
			while (true)
			{
				int iIndex = strResponse.IndexOf("\r\n");
				if (iIndex < 1)
					break;
				string strLine = strResponse.Substring(0, iIndex);
				strResponse = strResponse.Substring(iIndex + 2);
				lines.Add(strLine);
			}
			for (int i = 0; i < lines.Count; i++)
			{
				string strTmp = lines[i].ToString();
				if ((!(strTmp.StartsWith("+"))) && (!(strTmp.StartsWith("."))))
				{
					int iPos = strTmp.IndexOf(" ");
					if (iPos == -1)
						continue;
					string strMessageID = strTmp.Substring(0, iPos);
					strTmp = strTmp.Substring(iPos + 1);
					msgList.Add(strMessageID);
					sizeList.Add(strTmp);
				}
			}
		}

		/// <summary>
		/// Parses UIDL response if a single message is requested
		/// </summary>
		/// <param name="strResponse"></param>
		/// <returns></returns>
		public static string ParseUIDLSingle(string strResponse)
		{
			// Strips the reply the same way as ParseListSingle but returns the text unconverted.
			// Listing lines such as "1 abc" have no "+", so the result is "abc".
			string strRes = strResponse;
			if (strRes.StartsWith("+") && strRes.Length >= 4)
			{
				strRes = strRes.Substring(4);
			}

			int iEndI = strRes.IndexOf(" ");

			return strRes.Substring(iEndI + 1);
		}

		/// <summary>
		/// Parses UIDL response if more messages are being requested
		/// </summary>
		/// <param name="strResponse"></param>
		/// <param name="UidlList"></param>
		public static void ParseUIDLMultiple(string strResponse, ArrayList UidlList)
		{
			//break it up to chunks in buffer
			ArrayList lines = new ArrayList();
			while (true)
			{
				int iIndex = strResponse.IndexOf("\r\n");
				if (iIndex < 1)
					break;
				string strLine = strResponse.Substring(0, iIndex);
				strResponse = strResponse.Substring(iIndex + 2);
				lines.Add(strLine);
			}
			// Unlike ParseListMultiple, UidlList is not cleared here, so results are appended to
			// whatever it already holds.
			for (int i = 0; i < lines.Count; i++)
			{
				string strTmp = lines[i].ToString();
				if (!(strTmp.StartsWith("+")) && !(strTmp.StartsWith(".")))
				{
					UidlList.Add(ParseUIDLSingle(strTmp));
				}
			}
		}

		private static string ParseFromData(string strFromData)
		{
			string strAddress = "";
			string strPerson = "";

			// A person name wins over the address. The name is the text before "<", trimmed of
			// spaces and quotes; the address lies between "<" and ">" (or the end), trimmed of
			// spaces and angle brackets. " \"Sales\" <box>" gives "Sales", " <box>" gives "box",
			// and text without "<" is returned unchanged.
			int iIndexfound = strFromData.IndexOf("<");
			if (iIndexfound != -1)
			{
				int iEndIndex = strFromData.IndexOf(">", iIndexfound);
				if (iEndIndex == -1)
					iEndIndex = strFromData.Length;
				strAddress = strFromData.Substring(iIndexfound, iEndIndex - iIndexfound);
				strAddress = strAddress.Trim(" <>".ToCharArray());
				strPerson = strFromData.Substring(0, iIndexfound);
				strPerson = strPerson.Trim(" \"".ToCharArray());
			}
			if ((strPerson == "") && (strAddress == ""))
				return strFromData;
			else if (strPerson == "")
				return strAddress;
			else
				return strPerson;
		}

		private static string ParseTimeData(string strTimeData)
		{
			try
			{
				string strTmpTime = strTimeData;
				// Expects a weekday and a comma first; without a comma the value is returned as it
				// is. The day is then read from the two characters after the comma.
				int iRemoveData = strTmpTime.IndexOf(",");
				if (iRemoveData == -1)
				{
					return strTimeData;
				}
				strTmpTime = strTmpTime.Substring(iRemoveData);
				strTmpTime = strTmpTime.Trim(" ,".ToCharArray());
				int iDay = Convert.ToInt32(strTmpTime.Substring(0, 2));
				strTmpTime = strTmpTime.Substring(2);
				strTmpTime = strTmpTime.Trim();
				string strMonth = strTmpTime.Substring(0, 3);
				int iMonth;
				// Month abbreviations are compared with case; any other text returns the original
				// value.
				switch (strMonth)
				{
					case "Jan":
						iMonth = 1;
						break;
					case "Feb":
						iMonth = 2;
						break;
					case "Mar":
						iMonth = 3;
						break;
					case "Apr":
						iMonth = 4;
						break;
					case "May":
						iMonth = 5;
						break;
					case "Jun":
						iMonth = 6;
						break;
					case "Jul":
						iMonth = 7;
						break;
					case "Aug":
						iMonth = 8;
						break;
					case "Sep":
						iMonth = 9;
						break;
					case "Oct":
						iMonth = 10;
						break;
					case "Nov":
						iMonth = 11;
						break;
					case "Dec":
						iMonth = 12;
						break;
					default:
						return strTimeData;
				}

				strTmpTime = strTmpTime.Substring(3);
				strTmpTime = strTmpTime.Trim();
				// The year is the text up to the next space. If no space follows, IndexOf gives -1
				// and Substring throws, which is caught below. Seconds and anything after the
				// minutes are ignored.
				iRemoveData = strTmpTime.IndexOf(" ");
				int iYear = Convert.ToInt32(strTmpTime.Substring(0, iRemoveData));
				strTmpTime = strTmpTime.Substring(iRemoveData);
				strTmpTime = strTmpTime.Trim();
				int iHour = Convert.ToInt32(strTmpTime.Substring(0, 2));
				strTmpTime = strTmpTime.Substring(2);
				strTmpTime = strTmpTime.Trim(":".ToCharArray());
				int iMinutes = Convert.ToInt32(strTmpTime.Substring(0, 2));
				strTmpTime = strTmpTime.Substring(2);
				System.DateTime actualTime = new DateTime(iYear, iMonth, iDay, iHour, iMinutes, 0, 0);
				// The values are not zero-padded, so hour 8 and minute 5 give "8:5".
				string strTime = iHour.ToString() + ":" + iMinutes.ToString();
				// An empty culture name selects the invariant culture. Its short date pattern,
				// with yyyy cut to yy, gives month/day/two-digit year.
				System.Globalization.DateTimeFormatInfo dtFInfo = new System.Globalization.CultureInfo("").DateTimeFormat;
				string strDate = actualTime.ToString(dtFInfo.ShortDatePattern.Replace("yyyy", "yy"), dtFInfo);
				return strTime + " " + strDate;
			}
			catch (FormatException)
			{
				// Bad digits, out-of-range substrings and impossible dates (such as day 31 in
				// month 2, rejected by the DateTime constructor) all end in one of these three
				// catches, which each return this same fixed string.
				return "00:00 00.00.00";
			}
			catch (ArgumentOutOfRangeException)
			{
				return "00:00 00.00.00";
			}
			catch (OverflowException)
			{
				return "00:00 00.00.00";
			}
		}
	}
}
