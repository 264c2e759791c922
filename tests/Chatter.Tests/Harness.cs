using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Chatter.Logic;
using Xunit;

namespace Chatter.Tests
{
	/// <summary>
	/// One ngircd on loopback for the whole run, and per-user settings in a temporary folder.
	/// </summary>
	public sealed class IrcServer : IDisposable
	{
		public readonly int Port = FreePort();
		public readonly int SslPort = FreePort();
		public readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "chatter-tests-" + Guid.NewGuid().ToString("N"));
		private readonly Process server;

		public IrcServer()
		{
			// Set before anything reads Settings.Instance, so the real user's Settings.xml is never touched.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
			Directory.CreateDirectory(ConfigHome);
			string config = Path.Combine(ConfigHome, "ngircd.conf");
			// A self-signed certificate, which the user is asked to accept.
			Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=localhost -keyout key.pem -out cert.pem")
				{ UseShellExecute = false, WorkingDirectory = ConfigHome, RedirectStandardError = true }).WaitForExit();
			File.WriteAllText(config, "[Global]\nName = irc.chatter.test\nInfo = Chatter tests\nListen = 127.0.0.1\nPorts = " + Port
				+ "\nMotdPhrase = Welcome to the Chatter test server\n[Limits]\nMaxNickLength = 30\n[Options]\nDNS = yes\nIdent = yes\nPAM = no\n"
				+ "[SSL]\nPorts = " + SslPort + "\nCertFile = " + ConfigHome + "/cert.pem\nKeyFile = " + ConfigHome + "/key.pem\n");
			server = Process.Start(new ProcessStartInfo("ngircd", "-n -f \"" + config + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
			server.OutputDataReceived += delegate { };
			server.BeginOutputReadLine();
			Wait.Until(() => { try { new TcpClient("127.0.0.1", Port).Close(); return true; } catch (SocketException) { return false; } }, "ngircd to listen");
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Points the settings at this server alone, as the user would in Settings.xml.
		/// </summary>
		public void UseServer()
		{
			Settings.Instance.Servers.Listing = new ServerEntry[] { new ServerEntry() { Host = "127.0.0.1", Description = "Local", PortRange = Port.ToString() } };
			Settings.Instance.Servers.Default = "Local";
			Settings.Instance.Identd.Enabled = false;
		}

		public void Dispose()
		{
			server.Kill();
		}
	}

	[CollectionDefinition("Chatter")]
	public class ChatterCollection : ICollectionFixture<IrcServer> { }

	public static class Wait
	{
		public static void Until(Func<bool> condition, string what)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > 15000)
				{
					throw new TimeoutException("Timed out waiting for " + what);
				}
				Thread.Sleep(50);
			}
		}
	}

	public static class Private
	{
		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		public static object Call(object target, string name, params object[] args)
		{
			return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
		}
	}

	/// <summary>
	/// The program's main window, run on its own UI thread as Startup runs it.
	/// </summary>
	public sealed class Session : IDisposable
	{
		public ChatterMDI Main;
		private readonly ManualResetEvent ended = new ManualResetEvent(false);

		/// <summary>
		/// Sessions run one after another on one UI thread: under Mono, forms on a second UI
		/// thread were not given the events that the connection posted.
		/// </summary>
		private static readonly BlockingCollection<Action> uiWork = StartUiThread();

		private static BlockingCollection<Action> StartUiThread()
		{
			BlockingCollection<Action> work = new BlockingCollection<Action>();
			Thread thread = new Thread(() =>
			{
				foreach (Action action in work.GetConsumingEnumerable())
				{
					action();
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			return work;
		}

		public Session()
		{
			ManualResetEvent shown = new ManualResetEvent(false);
			Exception failure = null;
			uiWork.Add(() =>
			{
				try
				{
					Main = new ChatterMDI();
					Main.Shown += delegate { shown.Set(); };
					Application.Run(Main);
				}
				catch (Exception e)
				{
					// For instance, the X display could not be opened: say so at once.
					failure = e;
					shown.Set();
				}
				ended.Set();
			});
			Assert.True(shown.WaitOne(30000), "the main window did not open");
			Assert.Null(failure);
		}

		public T Get<T>(Func<T> function)
		{
			return (T)Main.Invoke(function);
		}

		public void Do(Action action)
		{
			Main.Invoke(action);
		}

		/// <summary>
		/// For handlers that open a modal dialog: returns at once.
		/// </summary>
		public void Post(Action action)
		{
			Main.BeginInvoke(action);
		}

		/// <summary>
		/// Clicks a menu item of the main window through its handler; returns at once, for dialogs.
		/// </summary>
		public void Click(string handler)
		{
			Post(() => Private.Call(Main, handler, null, EventArgs.Empty));
		}

		public string MenuText(string item)
		{
			return Get(() => Private.Field<MenuItem>(Main, item).Text);
		}

		public void WaitFor(Func<bool> condition, string what)
		{
			Wait.Until(() => Get(condition), what);
		}

		public T Child<T>(Func<T, bool> match) where T : Form
		{
			return Get(() => Main.MdiChildren.OfType<T>().FirstOrDefault(match));
		}

		public Channel Window(string name)
		{
			WaitFor(() => Main.MdiChildren.OfType<Channel>().Any(c => c.Text == name), "window " + name);
			return Child<Channel>(c => c.Text == name);
		}

		public Channel Status
		{
			get { return Child<Channel>(c => c.IsStatusWindow()); }
		}

		public string Text(Channel window)
		{
			return Get(() => Private.Field<RichTextBox>(window, "chatText").Text);
		}

		public void WaitForText(Channel window, string text)
		{
			try
			{
				WaitFor(() => Private.Field<RichTextBox>(window, "chatText").Text.Contains(text), text);
			}
			catch (TimeoutException)
			{
				Assert.Contains(text, Text(window));
			}
		}

		public string[] Users(Channel window)
		{
			return Get(() => Private.Field<ListBox>(window, "userList").Items.Cast<string>().ToArray());
		}

		/// <summary>
		/// Types a line into a window's entry box and presses Enter.
		/// </summary>
		public void Type(Channel window, string line)
		{
			Do(() =>
			{
				TextBox entry = Private.Field<TextBox>(window, "textEntry");
				entry.Text = line;
				Private.Call(window, "textEntry_KeyPress", entry, new KeyPressEventArgs('\r'));
			});
		}

		/// <summary>
		/// Fills in the Log in window's nickname and presses Connect.
		/// </summary>
		public void PressConnect(string nickname)
		{
			Login login = Child<Login>(l => true);
			Post(() =>
			{
				Private.Field<TextBox>(login, "nicknameText").Text = nickname;
				Private.Call(login, "connectButton_Click", login, EventArgs.Empty);
			});
		}

		/// <summary>
		/// Logs in and waits for the server's message of the day.
		/// </summary>
		public void LogIn(string nickname)
		{
			PressConnect(nickname);
			WaitForMotd();
		}

		public void WaitForMotd()
		{
			WaitFor(() => Main.MdiChildren.OfType<Channel>().Any(c => c.IsStatusWindow()), "the status window");
			WaitForText(Status, "motd: ");
		}

		/// <summary>
		/// The peer opens the channel first, so it is the channel's operator.
		/// </summary>
		public Channel Join(Peer op, string channel)
		{
			op.Send("JOIN " + channel);
			op.Expect(" 366 ");
			Type(Status, "/join " + channel);
			op.Expect(" JOIN ");
			Channel window = Window(channel);
			WaitFor(() => Private.Field<ListBox>(window, "userList").Items.Count == 2, "the user list of " + channel);
			return window;
		}

		/// <summary>
		/// Answers the next modal dialog that the program opens with its accept button, or closes it; gives the texts that it showed.
		/// </summary>
		public string Answer(string text)
		{
			Form dialog = null;
			WaitFor(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal)) != null, "a dialog");
			string answered = Get(() =>
			{
				string shown = string.Join(" ", dialog.Controls.Cast<Control>().Select(c => c.Text));
				TextBox box = dialog.Controls.OfType<TextBox>().FirstOrDefault();
				if (box != null)
				{
					box.Text = text;
				}
				if (dialog.AcceptButton != null)
				{
					dialog.AcceptButton.PerformClick();
				}
				else
				{
					dialog.Close();
				}
				return shown;
			});
			// Modal is cleared only when the dialog's own message loop has ended.
			WaitFor(() => !dialog.Modal, "the dialog to close");
			return answered;
		}

		public void Dispose()
		{
			try
			{
				Post(() => Main.Close());
			}
			catch (InvalidOperationException) { }
			ended.WaitOne(15000);
		}
	}

	/// <summary>
	/// A second IRC client over a plain socket, playing the other users.
	/// </summary>
	public sealed class Peer : IDisposable
	{
		public readonly string Nick;
		private readonly TcpClient client;
		private readonly StreamWriter writer;
		private readonly List<string> lines = new List<string>();

		public Peer(int port, string nick)
		{
			Nick = nick;
			client = new TcpClient("127.0.0.1", port);
			writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
			StreamReader reader = new StreamReader(client.GetStream());
			new Thread(() =>
			{
				try
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						if (line.StartsWith("PING "))
						{
							Send("PONG " + line.Substring(5));
						}
						lock (lines)
						{
							lines.Add(line);
						}
					}
				}
				catch (IOException) { }
				catch (ObjectDisposedException) { }
			}) { IsBackground = true }.Start();
			Send("NICK " + nick);
			Send("USER " + nick + " 0 * :" + nick);
			Expect(" 001 ");
		}

		public void Send(string line)
		{
			lock (writer)
			{
				writer.WriteLine(line);
			}
		}

		/// <summary>
		/// Waits for a line that holds the text, and takes it with the lines before it.
		/// </summary>
		public string Expect(string text)
		{
			string found = null;
			Wait.Until(() =>
			{
				lock (lines)
				{
					int index = lines.FindIndex(l => l.Contains(text));
					found = (index < 0) ? null : lines[index];
					lines.RemoveRange(0, index + 1);
				}
				return found != null;
			}, "'" + text + "' at " + Nick);
			return found;
		}

		public void Dispose()
		{
			client.Close();
		}
	}
}
