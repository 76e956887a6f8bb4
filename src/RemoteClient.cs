using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace TcpClientSample {
	/// <summary>
	/// Remote Client implements a thread that connects to a remote server
	/// </summary>
	public class RemoteClient
	{

		#region Delegate/event declarations
		public delegate void EventDelegate(object from, RemoteClientEventArgs args);
		public event EventDelegate myEvent;
		/// <summary>
		/// Runs on the send thread, so handlers must marshal to the UI thread themselves.
		/// </summary>
		public void issueEvent(RemoteClientEventArgs args) {
			myEvent(this, args);
		}
		#endregion

		string				m_message = "";
		string				m_serverIp = "0.0.0.0";
		int					m_serverPort = 695;
		string				m_sendMessageText = "";


		// ------------------------------------------------------------
		public string ServerIp {
			get { return m_serverIp; }
			set { m_serverIp = value; }
		}

		public int ServerPort {
			get { return m_serverPort; }
			set { m_serverPort = value; }
		}
		#region Constructors
		// ------------------------------------------------------------
		/// <summary>
		/// Remote Client used to issue commands and receive replies to remote devices.
		/// </summary>
		/// <param name="serverIp">String containing IP address of remote device</param>
		/// <param name="serverPort">Remote port</param>
		public RemoteClient(string serverIp, int serverPort) {
			ServerIp = serverIp;
			ServerPort = serverPort;
		}
		#endregion

		// ------------------------------------------------------------
		public void SendMessage(string message) {
			// The worker thread reads the text from this field, so it is set before the thread
			// starts.
			m_sendMessageText = message;
			Thread SendMessageRunner = new Thread(new ThreadStart(SendMessageThread) );
			SendMessageRunner.Start();
		}

		// ------------------------------------------------------------
		/// Thread to send a message out a RemoteInterface
		private void SendMessageThread() {
			TcpClient client;
			IPAddress serverIPAddress = null;
			// Start empty each run because the connect status below is appended with +=.
			m_message = string.Empty;
			try {
				// Text that is not an IP address throws FormatException; the error is reported and
				// no connection is tried.
				serverIPAddress = IPAddress.Parse(m_serverIp);
			}
			catch (FormatException) {
				m_message = "Invalid IP address entered - needs n.n.n.n, for example 192.168.0.103";
				ShowMessage(m_message);
				return; 
			}


			// Create a TcpClient for the remote server being connected to
			client = new TcpClient();
			Stream stm;

			try {
				client.Connect(new IPEndPoint(serverIPAddress, m_serverPort));
				m_message += "Status: Connecting...";
				ShowMessage(m_message);

				// ASCII encoding replaces characters above 127 with '?'; "test" becomes 4 bytes.
				byte[]			sendBytes = Encoding.ASCII.GetBytes(m_sendMessageText);  
				client.GetStream().Write(sendBytes, 0, sendBytes.Length);
				stm = client.GetStream();
			} 
			catch (InvalidOperationException) {		
				// GetStream throws this when the client is not connected.
				m_message = String.Format("Cannot connect to server: {0}", m_serverIp);
				ShowMessage(m_message);
				client.Close();
				return;
			}
			catch (ArgumentOutOfRangeException) {
				// IPEndPoint throws this for a port outside 0 to 65535.
				m_message = "Invalid port entered - needs a number from 0 to 65535";
				ShowMessage(m_message);
				client.Close();
				return;
			}
			catch (IOException sendError) {
				// Write throws this when the server resets the connection before the send.
				m_message = String.Format("Can't send to server: {0}\r\n{1}", m_serverIp, sendError.Message);
				ShowMessage(m_message);
				client.Close();
				return;
			}
			catch (SocketException socketError) {
				StringBuilder sb = new StringBuilder("");
				sb.Append( String.Format("Can't connect to server: {0}\r\n", m_serverIp));
				sb.Append( socketError.Message + "\r\n");
				sb.Append( "Socket Error Code: " + socketError.ErrorCode.ToString() );
				m_message = sb.ToString();
				ShowMessage(m_message);
				client.Close();
				return;
			}

			//Receive data

			byte[] receiveBytes = new byte[128];
			// One Read of at most 128 bytes; a longer reply is only partly read, and 0 means the
			// server closed without replying.
			int totalBytesReceived;
			try {
				totalBytesReceived = stm.Read(receiveBytes, 0, receiveBytes.Length);
			}
			catch (IOException readError) {
				// Read throws this when the server resets the connection after the send.
				m_message = String.Format("Can't read from server: {0}\r\n{1}", m_serverIp, readError.Message);
				ShowMessage(m_message);
				client.Close();
				return;
			}
			// Decode only the bytes actually read, not the whole buffer.
			string receiveString = Encoding.ASCII.GetString(receiveBytes, 0, totalBytesReceived);

			// display what we received
			m_message = String.Format("Received {0} bytes", totalBytesReceived);
			ShowMessage(m_message);
			m_message = String.Format("Message received: \"{0}\"", receiveString);
			ShowMessage(m_message);

			// close the connection
			client.Close();
		}

		// ------------------------------------------------------------
		private void ShowMessage(string message) {
			// build an evnet to pass back up to ResponseTextBox
			RemoteClientEventArgs e = new RemoteClientEventArgs(message, message.Length);
			// Add this message test to the ResponseTextBox text
			issueEvent(e);
		}
	}
}
