/*
 * Exercises the TCP client window end to end: it fills the window's text boxes, clicks its buttons
 * and menu, and reads the response box, against loopback listeners the tests start themselves. The
 * constructor shows a fresh form and picks out the four text boxes by their vertical order. Each
 * test then goes through Connect and WaitForResponse, and WaitForResponse pumps messages so that
 * lines posted from the form's worker thread reach the box. xUnit builds a new instance per test,
 * so every test gets its own form, which Dispose releases.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TcpClientSample.Tests
{
	/// <summary>
	/// Drives TcpClientForm as Main creates it; needs a display (Xvfb where there is no screen).
	/// </summary>
	public class TcpClientFormTests : IDisposable
	{
		TcpClientForm	m_form = new TcpClientForm();
		TextBox			m_serverIp, m_serverPort, m_message, m_response;

		public TcpClientFormTests() {
			m_form.Show();
			// The text boxes stand one below another: IP, port, message, response.
			TextBox[] boxes = m_form.Controls.OfType<TextBox>().OrderBy(box => box.Top).ToArray();
			m_serverIp = boxes[0];
			m_serverPort = boxes[1];
			m_message = boxes[2];
			m_response = boxes[3];
		}

		public void Dispose() {
			m_form.Dispose();
		}

		Button FindButton(string text) {
			return m_form.Controls.OfType<Button>().Single(button => button.Text == text);
		}

		/// <summary>
		/// The port is taken as an object so that callers can pass an int from a listener or a bad
		/// string such as "70000"; either way it reaches the box through ToString.
		/// </summary>
		void Connect(string serverIp, object port, string message) {
			m_serverIp.Text = serverIp;
			m_serverPort.Text = port.ToString();
			m_message.Text = message;
			FindButton("Connect").PerformClick();
		}

		// Pumps the form's messages until the response box holds the text, so the worker
		// thread's lines come back through BeginInvoke.
		void WaitForResponse(string text) {
			// With a ten-second deadline, a reply that never comes ends the loop, and
			// Assert.Contains then fails showing the box's actual text instead of hanging.
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!m_response.Text.Contains(text) && DateTime.Now < end) {
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.Contains(text, m_response.Text);
		}

		static int FreePort() {
			// Binding to port 0 lets the OS choose an unused port; once the listener stops,
			// nothing listens there, so a connect to it is refused.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void StartShowsTheFieldsButtonsAndFileExit() {
			Assert.Equal("Remote Client", m_form.Text);
			string[] labels = m_form.Controls.OfType<Label>().Select(label => label.Text).ToArray();
			Assert.Contains("Server IP Address:", labels);
			Assert.Contains("Server Port:", labels);
			Assert.Contains("Message Text:", labels);
			Assert.True(m_response.Multiline);
			Assert.NotNull(FindButton("Connect"));
			Assert.NotNull(FindButton("Clear"));
			MenuItem file = m_form.Menu.MenuItems[0];
			Assert.Equal("File", file.Text);
			Assert.Equal("Exit", file.MenuItems[0].Text);
			// A layout change that pushes any control past the client area fails here, and the
			// message names that control.
			foreach (Control control in m_form.Controls)
				Assert.True(m_form.ClientRectangle.Contains(control.Bounds), control.Text + " lies outside the window");
		}

		[Fact]
		public void ConnectSendsTheMessageAndShowsTheEchoedReply() {
			TcpListener echo = new TcpListener(IPAddress.Loopback, 0);
			echo.Start();
			// The handler reads one chunk of at most 128 bytes and writes back exactly that count,
			// so the 12-byte "hello device" returns whole, giving "Received 12 bytes".
			ThreadPool.QueueUserWorkItem(delegate {
				using (TcpClient client = echo.AcceptTcpClient()) {
					byte[] buffer = new byte[128];
					int count = client.GetStream().Read(buffer, 0, buffer.Length);
					client.GetStream().Write(buffer, 0, count);
				}
			});
			try {
				Connect("127.0.0.1", ((IPEndPoint)echo.LocalEndpoint).Port, "hello device");
				WaitForResponse("Message received: \"hello device\"\r\n");
				Assert.Equal("Status: Connecting...\r\nReceived 12 bytes\r\nMessage received: \"hello device\"\r\n", m_response.Text);
				Assert.True(FindButton("Connect").Enabled);
			}
			finally {
				echo.Stop();
			}
		}

		[Fact]
		public void ConnectReportsAnInvalidAddressOrPortAndARefusedPort() {
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try {
				Connect("not an address", ((IPEndPoint)listener.LocalEndpoint).Port, "test");
				WaitForResponse("Invalid IP address entered");
				// The 200 ms pause followed by a false Pending shows that an invalid address never
				// started a connection to the listener.
				Thread.Sleep(200);
				Assert.False(listener.Pending());
			}
			finally {
				listener.Stop();
			}

			// "70000" is above the TCP maximum of 65535 and "not a port" is not a number; both
			// must be reported and must leave Connect enabled.
			foreach (string port in new string[] { "70000", "not a port" }) {
				// Emptying the box first keeps the last round's text from satisfying
				// WaitForResponse early.
				m_response.Text = "";
				Connect("127.0.0.1", port, "test");
				WaitForResponse("Invalid port entered");
				Assert.True(FindButton("Connect").Enabled);
			}

			m_response.Text = "";
			Connect("127.0.0.1", FreePort(), "test");
			WaitForResponse("Socket Error Code: ");
			Assert.StartsWith("Can't connect to server: 127.0.0.1\r\n", m_response.Text);
			// A refused connection is reported without the "Connecting..." status line ever being
			// written.
			Assert.DoesNotContain("Status: Connecting...", m_response.Text);
		}

		[Fact]
		public void ConnectReportsAConnectionResetAfterTheSend() {
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			ThreadPool.QueueUserWorkItem(delegate {
				Socket socket = listener.AcceptSocket();
				// The server takes the message before the reset, so the send succeeds and only the
				// client's read fails, leaving no "Received" line.
				socket.Receive(new byte[128]);
				// Closing with a zero linger time resets the connection.
				socket.LingerState = new LingerOption(true, 0);
				socket.Close();
			});
			try {
				Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "test");
				WaitForResponse("Can't read from server: 127.0.0.1\r\n");
				Assert.DoesNotContain("Received", m_response.Text);
			}
			finally {
				listener.Stop();
			}
		}

		[Fact]
		public void ClearEmptiesTheResponseAndMessageText() {
			m_response.Text = "Status: Connecting...\r\n";
			m_message.Text = "test";
			FindButton("Clear").PerformClick();
			Assert.Equal("", m_response.Text);
			Assert.Equal("", m_message.Text);
		}

		[Fact]
		public void FileExitClosesTheForm() {
			m_form.Menu.MenuItems[0].MenuItems[0].PerformClick();
			// DoEvents lets the close request be processed before Visible is checked.
			Application.DoEvents();
			Assert.False(m_form.Visible);
		}
	}
}
