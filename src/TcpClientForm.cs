/*
 * Collects a server address, port and message text, and on Connect builds a new RemoteClient,
 * subscribes to its event and starts the send, which runs on a worker thread. Status and reply
 * lines come back through that event and are appended to the response box on the UI thread. Clear
 * empties the response and message boxes, and Exit ends the application.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO;

namespace TcpClientSample {
	/// <summary>
	/// Main form of the TCP client.
	/// </summary>
	public class TcpClientForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox ResponseTextBox;
		private System.Windows.Forms.TextBox ServerTextBox;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.Button cmdClear;
		private System.Windows.Forms.Button cmdConnect;
		private System.Windows.Forms.Label lblCommand;
		private System.Windows.Forms.TextBox txtServerPort;
		private System.Windows.Forms.Label lblServerPort;
		private System.Windows.Forms.TextBox txtMessage;
		private System.Windows.Forms.MenuItem menuExit;
		private System.Windows.Forms.Label lblServerIp;

		#region Constructor, Destructor
		public TcpClientForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cmdConnect = new System.Windows.Forms.Button();
			this.ResponseTextBox = new System.Windows.Forms.TextBox();
			this.lblServerIp = new System.Windows.Forms.Label();
			this.ServerTextBox = new System.Windows.Forms.TextBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuExit = new System.Windows.Forms.MenuItem();
			this.cmdClear = new System.Windows.Forms.Button();
			this.lblCommand = new System.Windows.Forms.Label();
			this.txtServerPort = new System.Windows.Forms.TextBox();
			this.lblServerPort = new System.Windows.Forms.Label();
			this.txtMessage = new System.Windows.Forms.TextBox();
			// 
			// cmdConnect
			// 
			this.cmdConnect.Location = new System.Drawing.Point(128, 244);
			this.cmdConnect.Size = new System.Drawing.Size(108, 20);
			this.cmdConnect.Text = "Connect";
			this.cmdConnect.Click += new System.EventHandler(this.cmdConnect_Click);
			// 
			// ResponseTextBox
			// 
			this.ResponseTextBox.Location = new System.Drawing.Point(4, 76);
			this.ResponseTextBox.Multiline = true;
			this.ResponseTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.ResponseTextBox.Size = new System.Drawing.Size(232, 164);
			this.ResponseTextBox.Text = "";
			// 
			// lblServerIp
			// 
			this.lblServerIp.Location = new System.Drawing.Point(4, 8);
			this.lblServerIp.Size = new System.Drawing.Size(116, 16);
			this.lblServerIp.Text = "Server IP Address:";
			// 
			// ServerTextBox
			// 
			this.ServerTextBox.Location = new System.Drawing.Point(128, 4);
			this.ServerTextBox.Size = new System.Drawing.Size(108, 22);
			this.ServerTextBox.Text = "192.168.1.102";
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuFile);
			// 
			// menuFile
			// 
			this.menuFile.MenuItems.Add(this.menuExit);
			this.menuFile.Text = "File";
			// 
			// menuExit
			// 
			this.menuExit.Text = "Exit";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// cmdClear
			// 
			this.cmdClear.Location = new System.Drawing.Point(4, 244);
			this.cmdClear.Size = new System.Drawing.Size(116, 20);
			this.cmdClear.Text = "Clear";
			this.cmdClear.Click += new System.EventHandler(this.cmdClear_Click);
			// 
			// lblCommand
			// 
			this.lblCommand.Location = new System.Drawing.Point(4, 56);
			this.lblCommand.Size = new System.Drawing.Size(116, 16);
			this.lblCommand.Text = "Message Text:";
			// 
			// txtServerPort
			// 
			this.txtServerPort.Location = new System.Drawing.Point(128, 28);
			this.txtServerPort.Size = new System.Drawing.Size(108, 22);
			this.txtServerPort.Text = "695";
			// 
			// lblServerPort
			// 
			this.lblServerPort.Location = new System.Drawing.Point(3, 32);
			this.lblServerPort.Size = new System.Drawing.Size(116, 16);
			this.lblServerPort.Text = "Server Port:";
			// 
			// txtMessage
			// 
			this.txtMessage.Location = new System.Drawing.Point(128, 52);
			this.txtMessage.Size = new System.Drawing.Size(108, 22);
			this.txtMessage.Text = "test";
			// 
			// TcpClientForm
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.txtMessage);
			this.Controls.Add(this.txtServerPort);
			this.Controls.Add(this.lblServerPort);
			this.Controls.Add(this.lblCommand);
			this.Controls.Add(this.cmdClear);
			this.Controls.Add(this.ServerTextBox);
			this.Controls.Add(this.lblServerIp);
			this.Controls.Add(this.cmdConnect);
			this.Controls.Add(this.ResponseTextBox);
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Text = "Remote Client";

		}
		#endregion

		#endregion

		#region Application entry point
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main() 
		{
			Application.Run(new TcpClientForm());
		}
		#endregion

		private void cmdConnect_Click(object sender, System.EventArgs e) {
			cmdConnect.Enabled = false;
			Cursor.Current = Cursors.WaitCursor;

			// Port text that is not an int is passed on as -1, which the worker thread reports as an
			// invalid port before any connection is tried.
			int port;
			RemoteClient client = new RemoteClient(ServerTextBox.Text, int.TryParse(txtServerPort.Text, out port) ? port : -1);

			// Subscribe before SendMessage, because the worker raises the event without checking
			// for subscribers.
			client.myEvent += new RemoteClient.EventDelegate(RemoteClient_MessageReceived);
			client.SendMessage(txtMessage.Text);

			// SendMessage returns once the thread starts, so the cursor and button come back right
			// away; a second click can start another send while the first still runs.
			Cursor.Current = Cursors.Default;
			cmdConnect.Enabled = true;
		}

		private void RemoteClient_MessageReceived(object sender, RemoteClientEventArgs e) {
			// messages arrive on the worker thread; hand them to the UI thread
			if (ResponseTextBox.InvokeRequired) {
				// Queues this same handler on the UI thread with the same arguments and returns
				// without blocking the worker; that call finds InvokeRequired false and appends.
				ResponseTextBox.BeginInvoke(new RemoteClient.EventDelegate(RemoteClient_MessageReceived), new object[] { sender, e });
				return;
			}
			// add the message and a CR/LF to the display.
			ResponseTextBox.Text += e.message + "\r\n";
		}

		private void cmdClear_Click(object sender, System.EventArgs e)
		{
			ResponseTextBox.Text = String.Empty;
			// Only the message text is cleared; the address and port stay for the next send.
			txtMessage.Text = String.Empty;
		}

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

	}
}
