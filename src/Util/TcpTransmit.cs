/*
 * Wraps a TCP server or client behind one facade that does all its network work on the caller's
 * thread. The constructor picks one local address from DNS, StartServer listens on port 20000, and
 * StartClient connects to a given literal address. The caller must call Receive repeatedly. Each
 * call briefly polls with Socket.Select, accepts new connections, reads up to 64 KiB per readable
 * socket and fires the registered callbacks. Server sessions are named by increasing integer ids
 * starting at 1, which every server callback and Send take.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

namespace Util {
	public class TcpTransmit {
		/// <summary>
		/// Owns one listening socket and the list of accepted sessions, and reports events through
		/// the action lists below.
		/// </summary>
		class ServerTcp : IDisposable {
			Socket m_listenSocket;
			class Session {
				public int uniqueId;
				public Socket socket;
			}
			List<Session> m_sessions = new List<Session>();
			/// <summary>
			/// Holds the last issued id, and the pre-increment in Receive gives the first session
			/// id 1. Ids are not reused after a disconnect.
			/// </summary>
			int m_uniqueId;
			/// <summary>
			/// One read buffer serves every session. Each chunk is copied into an array of exact
			/// size before firing, so handlers can keep it.
			/// </summary>
			byte[] m_readBuffer = new byte[MAX_BUFFER_LENGTH];

			public Param2Actions<int, byte[]> onDataReceive = new Param2Actions<int, byte[]>();
			public Param1Actions<int> onConnect = new Param1Actions<int>();
			public Param1Actions<int> onDisconnect = new Param1Actions<int>();
			public ParamActions onShutDown = new ParamActions();

			public void Start(IPAddress addr, int port) {
				m_listenSocket = new Socket(addr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				m_listenSocket.Bind(new IPEndPoint(addr.AddressFamily == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any, port));
				m_listenSocket.Listen(10);
				m_uniqueId = 0;
			}
			/// <summary>
			/// Sessions are closed without onDisconnect. onShutDown fires before the lists are
			/// cleared, so its subscribers hear it exactly once.
			/// </summary>
			public void Dispose() {
				for (int i = 0; i < m_sessions.Count; ++i) {
					m_sessions[i].socket.Close();
				}
				m_sessions.Clear();
				m_listenSocket.Close(); m_listenSocket = null;
				onShutDown.Fire();
				onDataReceive.Clear();
				onConnect.Clear();
				onDisconnect.Clear();
				onShutDown.Clear();
			}
			public void Receive() {
				if (m_listenSocket == null) { return; }

				// The list is rebuilt each call because Select removes the sockets that are not
				// readable.
				var readset = new List<Socket>();
				readset.Add(m_listenSocket);
				m_sessions.ForEach(it => readset.Add(it.socket));
			
				// The timeout is 30 microseconds, so this is a near-instant poll rather than a
				// wait.
				Socket.Select(readset, null, null, 30);

				for (int i = 0; i < readset.Count; ++i) {
					// A readable listener means a pending connection, so Accept returns without
					// blocking.
					if (readset[i] == m_listenSocket) {
						var session = new Session();
						session.socket = m_listenSocket.Accept();
						session.uniqueId = ++m_uniqueId;
						m_sessions.Add(session);
						onConnect.Fire(session.uniqueId);
					}
					else {
						try {
							// TCP has no message framing, so one chunk may hold part of a message
							// or several messages.
							int receiveBytes = readset[i].Receive(m_readBuffer);
							if (receiveBytes > 0) {
								byte[] receiveData = new byte[receiveBytes];
								Array.Copy(m_readBuffer, receiveData, receiveBytes);
								var session = m_sessions.Find(it => it.socket == readset[i]);
								if (session != null) {
									onDataReceive.Fire(session.uniqueId, receiveData);
								}
							}
							else {
								// Zero bytes means the peer closed the connection in an orderly
								// way.
								Disconnect(readset[i]);
							}
						}
						catch (Exception e) {
							Console.WriteLine(e.Message);
							Disconnect(readset[i]);
						}
					}
				}
			}
			/// <summary>
			/// Fires onDisconnect only if the socket still belongs to a session, but always closes
			/// the socket.
			/// </summary>
			void Disconnect(Socket dataSocket) {
				int index = m_sessions.FindIndex(it => it.socket == dataSocket);
				if (index >= 0) {
					var session = m_sessions[index];
					m_sessions.RemoveAt(index);
					onDisconnect.Fire(session.uniqueId);
				}
				dataSocket.Close();
			}
			/// <summary>
			/// Skips ids listed in exceptSessions. For example, with sessions 1, 2 and 3,
			/// Broadcast(d, 2) sends to 1 and 3.
			/// </summary>
			public void Broadcast(byte[] data, params int[] exceptSessions) {
				for (int i = 0; i < m_sessions.Count; ++i) {
					if (!Array.Exists(exceptSessions, it =>
					                  it == m_sessions[i].uniqueId)) {
						try {
							m_sessions[i].socket.Send(data);
						}
						catch (Exception e) {
							// The dropped session is found and removed by the next Receive.
							Console.WriteLine(e.Message);
						}
					}
				}
			}
			/// <summary>
			/// An unknown id is ignored. Errors from Socket.Send are not caught here and reach the
			/// caller.
			/// </summary>
			public void Send(int session, byte[] data) {
				int index = m_sessions.FindIndex(it => it.uniqueId == session);
				if (index >= 0) {
					m_sessions[index].socket.Send(data);
				}
			}
		}

		class ClientTcp : IDisposable {
			Socket m_socket;
			public void Start(string ipAddr, int port) {
				bool v6 = ipAddr.Contains(":");
				m_socket = new Socket(v6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork,
				                      SocketType.Stream, ProtocolType.Tcp);
				m_socket.Connect(IPAddress.Parse(ipAddr), port);
			}
			public void Dispose() {
				if (m_socket != null) {
					m_socket.Close(); m_socket = null;
				}
			}
			/// <summary>
			/// After a zero-byte read or an error, the socket is disposed and onShutDown fires.
			/// Later calls then return at once.
			/// </summary>
			public void Receive() {
				if (m_socket == null) { return; }
				try {
					var readset = new List<Socket>() { m_socket };
					Socket.Select(readset, null, null, 30);
					if (readset.Count > 0) {
						int receiveBytes = m_socket.Receive(m_readBuffer);
						if (receiveBytes > 0) {
							byte[] receiveData = new byte[receiveBytes];
							Array.Copy(m_readBuffer, receiveData, receiveBytes);
							onDataReceive.Fire(receiveData);
						}
						else {
							Dispose();
							onShutDown.Fire();
						}
					}
				}
				catch (Exception) {
					Dispose();
					onShutDown.Fire();
				}
			}
			byte[] m_readBuffer = new byte[MAX_BUFFER_LENGTH];

			public Param1Actions<byte[]> onDataReceive = new Param1Actions<byte[]>();
			public ParamActions onShutDown = new ParamActions();
			
			/// <summary>
			/// On ObjectDisposedException it drops the socket and signals shutdown. Every other
			/// exception is swallowed.
			/// </summary>
			public void Send(byte[] data) {
				try {
					m_socket.Send(data);
				}
				catch (ObjectDisposedException) {
					m_socket = null;
					onShutDown.Fire();
				}
				catch (Exception) {
				}
			}
		}

		const int MAX_BUFFER_LENGTH = 65536;
		ServerTcp m_serverTcp;
		ClientTcp m_clientTcp;
		IPAddress m_addr;
		/// <summary>
		/// Keeps only the first IPv4 or IPv6 address in the host's DNS entry. m_addr stays null if
		/// there is none.
		/// </summary>
		public TcpTransmit() {
			var addresses = new List<IPAddress>();
			var entry = Dns.GetHostEntry(Dns.GetHostName());
			for (int i = 0; i < entry.AddressList.Length; ++i) {
				var it = entry.AddressList[i];
				if (it.AddressFamily == AddressFamily.InterNetwork ||
				    it.AddressFamily == AddressFamily.InterNetworkV6) {
					addresses.Add(it);
					break;
				}
			}
			if (addresses.Count > 0) {
				m_addr = addresses[0];
			}
		}
		/// <summary>
		/// Registers the callbacks before Start. Only the family of m_addr matters, because the
		/// server binds the wildcard address.
		/// </summary>
		public void StartServer(Action<int, byte[]> onReceive,
		                        Action<int> onConnect,
		                        Action<int> onDisconnect,
		                        Action onShutDown) {
			m_serverTcp = new ServerTcp();
			m_serverTcp.onDataReceive.Add(onReceive);
			m_serverTcp.onConnect.Add(onConnect);
			m_serverTcp.onDisconnect.Add(onDisconnect);
			m_serverTcp.onShutDown.Add(onShutDown);
			m_serverTcp.Start(m_addr, 20000);
		}
		/// <summary>
		/// Connect blocks until it succeeds or throws. Registering callbacks afterwards is
		/// harmless, because nothing is delivered until Receive runs.
		/// </summary>
		public void StartClient(string ipAddr, int port,
		                        Action<byte[]> onReceive,
		                        Action onShutDown) {
			m_clientTcp = new ClientTcp();
			m_clientTcp.Start(ipAddr, port);
			m_clientTcp.onDataReceive.Add(onReceive);
			m_clientTcp.onShutDown.Add(onShutDown);
		}

		/// <summary>
		/// The client object stays set after Dispose, but its Receive then returns immediately
		/// because its socket is null.
		/// </summary>
		public void Stop() {
			if (m_serverTcp != null) {
				m_serverTcp.Dispose(); m_serverTcp = null;
			}
			if (m_clientTcp != null) {
				m_clientTcp.Dispose();
			}
		}
		/// <summary>
		/// Without a started server, this and Send(int, byte[]) do nothing.
		/// </summary>
		public void Broadcast(byte[] data, params int[] exceptSessions) {
			if (m_serverTcp != null) {
				m_serverTcp.Broadcast(data, exceptSessions);
			}
		}
		public void Send(int session, byte[] data) {
			if (m_serverTcp != null) {
				m_serverTcp.Send(session, data);
			}
		}
		public void Send(byte[] data) {
			if (m_clientTcp != null) {
				m_clientTcp.Send(data);
			}
		}
		/// <summary>
		/// Drives the server and the client in turn. It must be called repeatedly, because no other
		/// code reads the sockets.
		/// </summary>
		public void Receive() {
			if (m_serverTcp != null) {
				m_serverTcp.Receive();
			}
			if (m_clientTcp != null) {
				m_clientTcp.Receive();
			}
		}
	}
}
