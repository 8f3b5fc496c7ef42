using System;
using System.Net.Sockets;
using System.Net;

namespace UtilTools {
	/// <summary>
	/// 异步Tcp/ip通信客户端;
	/// </summary>
	public class SktClient {
		public Socket Socket;//Socket连接对象
		public event Action OnClose;
		public event Action<Socket, byte[]> OnReceive;//打开关闭事件、接收数据事件;
		public event Action<bool, string, int> OnConnect;
		public string Ip { get; set; }//目标ip
		public int Port { get; set; }//目标端口


		/// <summary>
		/// Every receive reuses this one buffer, sized at construction (4096 bytes by default);
		/// OnReceive is handed a copy of the bytes read.
		/// </summary>
		private readonly byte[] BufferData;//收发数据缓存
		private SocketAsyncEventArgs ReceiveEventArgs;

		public SktClient() {
			this.BufferData = new byte[4096];
		}

		public SktClient(int BufferSize) {
			this.BufferData = new byte[BufferSize];
		}
		
		public void Connect(string ip, int port) {
			//设置ip和端口，后面用到
			this.Ip = ip;
			this.Port = port;
			//创建TCP----Socket 客户端
			Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			
			//服务器端创建的IPEndPoint对象的IP地址和端口要一致
			Socket.BeginConnect(GetEndPoint(ip, port), (ar) => { ConnectCompleted(ar); }, null);//开始连接
		}

		public void Send(byte[] buffer) {
			if(Socket != null && Socket.Connected) {
				SocketAsyncEventArgs e = new SocketAsyncEventArgs();
				e.SetBuffer(buffer, 0, buffer.Length);
				e.Completed += (sender, args) => { SendCompleted(args); };
				if(!Socket.SendAsync(e)) {
					SendCompleted(e);
				}
			}
		}
		
		public void Close() {
			if(Socket != null) {
				Socket.Close();
				Socket = null;
				OnClose?.Invoke();
			}
		}
		//------客户端异步事件------
		//连接服务器
		private void ConnectCompleted(IAsyncResult ar) {
			
			try {
				// EndConnect throws when the connection failed; that path reports false through
				// OnConnect and never starts the receive loop.
				Socket.EndConnect(ar);
				OnConnect?.Invoke(true, Ip, Port);
				ReceiveAsync();
			} catch(Exception e) {
				OnConnect?.Invoke(false, Ip, Port);
			}
		}
		//发送数据（客户端与服务器通讯方法完全一样）
		private void SendCompleted(SocketAsyncEventArgs e) {
			if(e.SocketError != SocketError.Success) {
				// A failed send closes the socket and reconnects to the same Ip and Port, which
				// replaces the Socket object.
				Close();
				Connect(Ip, Port);
			}
			e.Dispose();
		}
		//接收数据（客户端与服务器通讯方法完全一样）
		private void ReceiveAsync() {
			// The event args are built once and reused for every receive.
			if(ReceiveEventArgs == null) {
				ReceiveEventArgs = new SocketAsyncEventArgs();
				ReceiveEventArgs.SetBuffer(BufferData, 0, BufferData.Length);
				ReceiveEventArgs.Completed += new EventHandler<SocketAsyncEventArgs>(Socket_Completed);
			}
			// ReceiveAsync returns false when it completed at once; Completed is not raised then.
			if(Socket != null && Socket.Connected && !Socket.ReceiveAsync(ReceiveEventArgs)) {
				Socket_Completed(Socket, ReceiveEventArgs);
			}
		}
		private void Socket_Completed(object sender, SocketAsyncEventArgs e) {
			// A completion from a socket that was closed or replaced is ignored.
			if(e.LastOperation == SocketAsyncOperation.Receive && sender == Socket) {
				if(e.SocketError == SocketError.Success && e.BytesTransferred > 0) {
					// The handler gets a copy of the BytesTransferred bytes only.
					byte[] data = new byte[e.BytesTransferred];
					Array.Copy(e.Buffer, e.Offset, data, 0, e.BytesTransferred);
					OnReceive?.Invoke(Socket, data);
					ReceiveAsync();
				}
				else {
					// A zero-byte receive means the server closed the connection.
					Close();
				}
			}
		}
		private IPEndPoint GetEndPoint(string ip, int port) {
			// IPAddress.Parse accepts only literal addresses; a host name throws FormatException.
			return new IPEndPoint(IPAddress.Parse(ip), port);
		}
	}
}
