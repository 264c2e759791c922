// Replacement for the NetIrc2 library: a small IRC client written from Chatter's calls.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NetIrc2
{
	// An RFC 1413 ident server answering every query with the same user.
	public class IdentServer
	{
		TcpListener listener;

		public string OperatingSystem { get; set; }
		public string UserID { get; set; }

		public void Start(int port)
		{
			Stop();
			TcpListener newListener = new TcpListener(IPAddress.Any, port);
			newListener.Start();
			listener = newListener;
			Thread thread = new Thread(() => Accept(newListener));
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			if (listener != null)
			{
				listener.Stop();
				listener = null;
			}
		}

		void Accept(TcpListener from)
		{
			try
			{
				while (true)
				{
					TcpClient client = from.AcceptTcpClient();
					ThreadPool.QueueUserWorkItem(state => Answer(client));
				}
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			catch (InvalidOperationException)
			{
			}
		}

		void Answer(TcpClient client)
		{
			try
			{
				using (client)
				{
					client.ReceiveTimeout = 30000;
					NetworkStream stream = client.GetStream();
					string query = new StreamReader(stream, Encoding.ASCII).ReadLine();
					if (query == null)
					{
						return;
					}
					string[] ports = query.Split(',');
					int local, remote;
					string reply = (ports.Length == 2 && int.TryParse(ports[0].Trim(), out local) && int.TryParse(ports[1].Trim(), out remote))
						? string.Format("{0}, {1} : USERID : {2} : {3}\r\n", local, remote, OperatingSystem, UserID)
						: query.Trim() + " : ERROR : INVALID-PORT\r\n";
					byte[] bytes = Encoding.UTF8.GetBytes(reply);
					stream.Write(bytes, 0, bytes.Length);
				}
			}
			catch (IOException)
			{
			}
			catch (SocketException)
			{
			}
		}
	}
}
