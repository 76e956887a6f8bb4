using System;

namespace TcpClientSample
{
	/// <summary>
	/// Remote client event arguments
	/// </summary>
	public class RemoteClientEventArgs : EventArgs
	{
		public string					message;
		public int						length;

		/// <summary>
		/// ShowMessage passes message.Length, a character count, not the number of bytes received.
		/// </summary>
		public RemoteClientEventArgs(string message, int length) {
			this.message = message;		// Text to display in ResponseTextBox
			this.length = length;		// Length of the message text
		}
	}
}
