// Replacement for the NetIrc2 library: a small IRC client written from Chatter's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using NetIrc2.Events;
using NetIrc2.Parsing;

namespace NetIrc2
{
	public class IrcClientConnectionOptions
	{
		public bool Ssl { get; set; }
		public RemoteCertificateValidationCallback SslCertificateValidationCallback { get; set; }
		public string SslHostname { get; set; }
	}

	// An IRC (RFC 1459/2812) client connection. Events are raised through the
	// SynchronizationContext of the thread that called Connect.
	public class IrcClient
	{
		readonly object sendLock = new object();
		TcpClient client;
		Stream stream;
		SynchronizationContext context;

		public IrcString ClientVersion { get; set; }

		public bool IsConnected
		{
			get { lock (sendLock) { return stream != null; } }
		}

		public event EventHandler<ChatMessageEventArgs> GotMessage;
		public event EventHandler<ChatMessageEventArgs> GotNotice;
		public event EventHandler<ChatMessageEventArgs> GotChatAction;
		public event EventHandler<JoinLeaveEventArgs> GotJoinChannel;
		public event EventHandler<JoinLeaveEventArgs> GotLeaveChannel;
		public event EventHandler<KickEventArgs> GotUserKicked;
		public event EventHandler<QuitEventArgs> GotUserQuit;
		public event EventHandler<NameChangeEventArgs> GotNameChange;
		public event EventHandler<ModeEventArgs> GotMode;
		public event EventHandler<NameListReplyEventArgs> GotNameListReply;
		public event EventHandler<SimpleMessageEventArgs> GotMotdText;
		public event EventHandler<PingReplyEventArgs> GotPingReply;
		public event EventHandler GotChannelListBegin;
		public event EventHandler<ChannelListEntryEventArgs> GotChannelListEntry;
		public event EventHandler GotChannelListEnd;
		public event EventHandler<IrcErrorEventArgs> GotIrcError;

		public void Connect(string hostname, int port, IrcClientConnectionOptions options)
		{
			Close();
			TcpClient newClient = new TcpClient();
			Stream newStream;
			try
			{
				newClient.Connect(hostname, port);
				newStream = newClient.GetStream();
				if (options != null && options.Ssl)
				{
					// Mono checks the certificate on another thread, so the caller's callback (which
					// may ask the user) is called here, on the caller's thread, after the handshake.
					X509Certificate certificate = null;
					X509Chain chain = null;
					SslPolicyErrors errors = SslPolicyErrors.None;
					SslStream ssl = new SslStream(newStream, false, (sender, c, ch, e) =>
					{
						certificate = c;
						chain = ch;
						errors = e;
						return true;
					});
					newStream = ssl;
					ssl.AuthenticateAsClient(options.SslHostname ?? hostname);
					RemoteCertificateValidationCallback check = options.SslCertificateValidationCallback;
					if (check != null ? !check(ssl, certificate, chain, errors) : errors != SslPolicyErrors.None)
					{
						throw new AuthenticationException("The server's certificate was refused.");
					}
				}
			}
			catch
			{
				newClient.Close();
				throw;
			}
			lock (sendLock)
			{
				context = SynchronizationContext.Current;
				client = newClient;
				stream = newStream;
			}
			Thread reader = new Thread(() => Read(newStream));
			reader.IsBackground = true;
			reader.Start();
		}

		public void LogIn(IrcString username, IrcString realName, IrcString nickname)
		{
			Send("NICK", nickname);
			Send("USER", username, "0", "*", realName);
		}

		public void LogOut()
		{
			Send("QUIT");
		}

		public void Close()
		{
			lock (sendLock)
			{
				if (client == null)
				{
					return;
				}
				try
				{
					client.Client.Shutdown(SocketShutdown.Both);
					stream.Close();
				}
				catch (IOException)
				{
				}
				catch (SocketException)
				{
				}
				client.Close();
				client = null;
				stream = null;
			}
		}

		public void Message(IrcString recipient, IrcString message)
		{
			Send("PRIVMSG", recipient, message);
		}

		public void Notice(IrcString recipient, IrcString message)
		{
			Send("NOTICE", recipient, message);
		}

		public void ChatAction(IrcString recipient, IrcString message)
		{
			Send("PRIVMSG", recipient, Ctcp("ACTION", message));
		}

		public void Join(IrcString channel)
		{
			Send("JOIN", channel);
		}

		public void Leave(IrcString channel)
		{
			Send("PART", channel);
		}

		public void ListChannels()
		{
			Send("LIST");
		}

		public void ChangeName(IrcString newName)
		{
			Send("NICK", newName);
		}

		// A CTCP PING carrying the Unix time in milliseconds; the answer gives GotPingReply.
		public void Ping(IrcString nickname)
		{
			Send("PRIVMSG", nickname, Ctcp("PING", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString()));
		}

		static IrcString Ctcp(string command, IrcString argument)
		{
			byte[] bytes = Encoding.ASCII.GetBytes("\x01" + command + " ").Concat(argument.Bytes).Concat(new byte[] { 1 }).ToArray();
			return new IrcString(bytes);
		}

		// Writes one line; the last argument becomes a trailing one when it needs to be.
		void Send(string command, params IrcString[] arguments)
		{
			lock (sendLock)
			{
				if (stream == null)
				{
					return;
				}
				List<byte> line = new List<byte>(Encoding.ASCII.GetBytes(command));
				for (int i = 0; i < arguments.Length; i++)
				{
					byte[] argument = (arguments[i] ?? IrcString.Empty).Bytes;
					line.Add((byte)' ');
					if (i == arguments.Length - 1 && (argument.Length == 0 || argument[0] == ':' || Array.IndexOf(argument, (byte)' ') >= 0))
					{
						line.Add((byte)':');
					}
					line.AddRange(argument);
				}
				line.Add((byte)'\r');
				line.Add((byte)'\n');
				try
				{
					stream.Write(line.ToArray(), 0, line.Count);
					stream.Flush();
				}
				catch (Exception)
				{
					Close();
				}
			}
		}

		void Read(Stream from)
		{
			byte[] buffer = new byte[4096];
			List<byte> pending = new List<byte>();
			while (true)
			{
				int count;
				try
				{
					count = from.Read(buffer, 0, buffer.Length);
				}
				catch (Exception)
				{
					// Mono's SslStream wraps the failure of a closed socket in an AggregateException.
					count = 0;
				}
				if (count <= 0)
				{
					break;
				}
				for (int i = 0; i < count; i++)
				{
					if (buffer[i] != '\n')
					{
						pending.Add(buffer[i]);
						continue;
					}
					if (pending.Count > 0 && pending[pending.Count - 1] == '\r')
					{
						pending.RemoveAt(pending.Count - 1);
					}
					byte[] line = pending.ToArray();
					pending.Clear();
					if (line.Length > 0)
					{
						Handle(line);
					}
				}
			}
			lock (sendLock)
			{
				if (stream == from)
				{
					Close();
				}
			}
		}

		// An event still waiting in the context when the connection is closed is dropped.
		void Raise(Action action)
		{
			Stream from = stream;
			if (context != null)
			{
				context.Post(state =>
				{
					if (from != null && stream == from)
					{
						action();
					}
				}, null);
			}
			else
			{
				action();
			}
		}

		// Splits "[:prefix] COMMAND params [:trailing]" and raises the matching event.
		void Handle(byte[] line)
		{
			bool hasPrefix = line[0] == ':';
			List<IrcString> parts = new List<IrcString>();
			int i = hasPrefix ? 1 : 0;
			while (i < line.Length)
			{
				if (line[i] == ' ')
				{
					i++;
					continue;
				}
				int start = i, end;
				if (line[i] == ':' && parts.Count > (hasPrefix ? 1 : 0))
				{
					start++;
					end = line.Length;
				}
				else
				{
					end = Array.IndexOf(line, (byte)' ', i);
					end = end < 0 ? line.Length : end;
				}
				parts.Add(Part(line, start, end));
				i = end;
			}
			if (parts.Count < (hasPrefix ? 2 : 1))
			{
				return;
			}
			IrcIdentity sender = hasPrefix ? IrcIdentity.Parse(parts[0]) : null;
			string command = parts[hasPrefix ? 1 : 0].ToString().ToUpperInvariant();
			IrcString[] p = parts.Skip(hasPrefix ? 2 : 1).ToArray();
			IrcString last = p.Length > 0 ? p[p.Length - 1] : null;
			switch (command)
			{
				case "PING":
					Send("PONG", last ?? IrcString.Empty);
					break;
				case "PRIVMSG":
				case "NOTICE":
					if (p.Length >= 2)
					{
						HandleMessage(sender, p[0], p[1], command == "NOTICE");
					}
					break;
				case "JOIN":
				case "PART":
					if (p.Length >= 1 && sender != null)
					{
						JoinLeaveEventArgs e = new JoinLeaveEventArgs(sender, Split(p[0], ','));
						Raise(() => (command == "JOIN" ? GotJoinChannel : GotLeaveChannel)?.Invoke(this, e));
					}
					break;
				case "KICK":
					if (p.Length >= 2 && sender != null)
					{
						KickEventArgs e = new KickEventArgs(sender, p[1], p[0], p.Length >= 3 ? p[2] : null);
						Raise(() => GotUserKicked?.Invoke(this, e));
					}
					break;
				case "QUIT":
					if (sender != null)
					{
						QuitEventArgs e = new QuitEventArgs(sender, last);
						Raise(() => GotUserQuit?.Invoke(this, e));
					}
					break;
				case "NICK":
					if (p.Length >= 1 && sender != null)
					{
						NameChangeEventArgs e = new NameChangeEventArgs(sender, p[0]);
						Raise(() => GotNameChange?.Invoke(this, e));
					}
					break;
				case "MODE":
					if (p.Length >= 2)
					{
						ModeEventArgs e = new ModeEventArgs(sender, p[0], p[1], p.Skip(2).ToArray());
						Raise(() => GotMode?.Invoke(this, e));
					}
					break;
				case "353":
					if (p.Length >= 3)
					{
						NameListReplyEventArgs e = new NameListReplyEventArgs(p[p.Length - 2], Split(last, ' '));
						Raise(() => GotNameListReply?.Invoke(this, e));
					}
					break;
				case "372":
					if (p.Length >= 1)
					{
						SimpleMessageEventArgs e = new SimpleMessageEventArgs(last);
						Raise(() => GotMotdText?.Invoke(this, e));
					}
					break;
				case "321":
					Raise(() => GotChannelListBegin?.Invoke(this, EventArgs.Empty));
					break;
				case "322":
					if (p.Length >= 3)
					{
						int users;
						int.TryParse(p[2].ToString(), out users);
						ChannelListEntryEventArgs e = new ChannelListEntryEventArgs(p[1], users, p.Length >= 4 ? p[3] : IrcString.Empty);
						Raise(() => GotChannelListEntry?.Invoke(this, e));
					}
					break;
				case "323":
					Raise(() => GotChannelListEnd?.Invoke(this, EventArgs.Empty));
					break;
				default:
					int code;
					if (command.Length == 3 && int.TryParse(command, out code) && code >= 400 && code <= 599)
					{
						IrcErrorEventArgs e = new IrcErrorEventArgs((IrcReplyCode)code);
						Raise(() => GotIrcError?.Invoke(this, e));
					}
					break;
			}
		}

		// PRIVMSG and NOTICE, with CTCP ACTION, VERSION and PING.
		void HandleMessage(IrcIdentity sender, IrcString recipient, IrcString text, bool notice)
		{
			byte[] bytes = text.Bytes;
			if (bytes.Length == 0 || bytes[0] != 1)
			{
				ChatMessageEventArgs e = new ChatMessageEventArgs(sender, recipient, text);
				Raise(() => (notice ? GotNotice : GotMessage)?.Invoke(this, e));
				return;
			}
			int end = bytes.Length > 1 && bytes[bytes.Length - 1] == 1 ? bytes.Length - 1 : bytes.Length;
			int space = Array.IndexOf(bytes, (byte)' ', 1, end - 1);
			string ctcp = Encoding.ASCII.GetString(bytes, 1, (space < 0 ? end : space) - 1).ToUpperInvariant();
			IrcString argument = space < 0 ? IrcString.Empty : Part(bytes, space + 1, end);
			if (ctcp == "ACTION" && !notice)
			{
				ChatMessageEventArgs e = new ChatMessageEventArgs(sender, recipient, argument);
				Raise(() => GotChatAction?.Invoke(this, e));
			}
			else if (sender == null)
			{
				return;
			}
			else if (ctcp == "VERSION" && !notice)
			{
				Notice(sender.Nickname, Ctcp("VERSION", ClientVersion ?? IrcString.Empty));
			}
			else if (ctcp == "PING" && !notice)
			{
				Notice(sender.Nickname, Ctcp("PING", argument));
			}
			else if (ctcp == "PING")
			{
				long sent;
				if (long.TryParse(argument.ToString(), out sent))
				{
					PingReplyEventArgs e = new PingReplyEventArgs(sender, (int)(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - sent));
					Raise(() => GotPingReply?.Invoke(this, e));
				}
			}
		}

		static IrcString[] Split(IrcString text, char separator)
		{
			List<IrcString> parts = new List<IrcString>();
			byte[] bytes = text.Bytes;
			for (int start = 0, i = 0; i <= bytes.Length; i++)
			{
				if (i == bytes.Length || bytes[i] == separator)
				{
					if (i > start)
					{
						parts.Add(Part(bytes, start, i));
					}
					start = i + 1;
				}
			}
			return parts.ToArray();
		}

		static IrcString Part(byte[] bytes, int start, int end)
		{
			byte[] part = new byte[end - start];
			Array.Copy(bytes, start, part, 0, part.Length);
			return new IrcString(part);
		}
	}
}
