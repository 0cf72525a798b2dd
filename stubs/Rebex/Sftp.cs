// Replacement for Rebex.Net.Sftp (not the original Rebex library): the members AqiTransfer calls,
// handed on to SSH.NET's SftpClient on port 22. The callers make no licence call and none is added.
using System.IO;
using Renci.SshNet;

namespace Rebex.Net
{
	public class Sftp
	{
		private string _serverName;
		private SftpClient _client;

		public bool IsConnected
		{
			get { return _client != null && _client.IsConnected; }
		}

		/// <summary>Keeps the server name; the connection is opened by Login.</summary>
		public void Connect( string serverName )
		{
			_serverName = serverName;
		}

		public void Login( string userName, string password )
		{
			Disconnect();
			_client = new SftpClient( _serverName, 22, userName, password );
			_client.Connect();
		}

		public void PutFile( string localPath, string remotePath )
		{
			using ( var stream = File.OpenRead( localPath ) )
			{
				_client.UploadFile( stream, remotePath, true );
			}
		}

		public void Disconnect()
		{
			if ( _client == null )
				return;
			if ( _client.IsConnected )
				_client.Disconnect();
			_client.Dispose();
			_client = null;
		}
	}
}
