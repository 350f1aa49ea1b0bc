using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The window keeps static state (its singleton, the listening port), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TFTP_Server.Tests
{
	/// <summary>
	/// Runs a test in a new empty working folder, where the window keeps its config file.
	/// </summary>
	public sealed class WorkFolder : IDisposable
	{
		private readonly string previous = Environment.CurrentDirectory;
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tftp-test-" + Guid.NewGuid().ToString("N"));

		public WorkFolder()
		{
			Directory.CreateDirectory(Path);
			Environment.CurrentDirectory = Path;
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = previous;
			try { Directory.Delete(Path, true); } catch (IOException) { }
		}
	}

	public static class Pump
	{
		/// <summary>Runs the window's messages until the condition holds; the window's Invoke calls need them.</summary>
		public static void Until(Func<bool> done, int milliseconds = 5000)
		{
			DateTime deadline = DateTime.Now.AddMilliseconds(milliseconds);
			while (!done())
			{
				if (DateTime.Now > deadline)
				{
					throw new TimeoutException("Condition not met in time");
				}
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		public static void For(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			Until(() => DateTime.Now > end, milliseconds + 1000);
		}

		/// <summary>A private member of the window or dialog, where a button or dialog is the way in.</summary>
		public static T Get<T>(object owner, string field)
		{
			return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		public static void Call(object owner, string method, params object[] args)
		{
			owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
		}
	}

	/// <summary>
	/// A TFTPWindow shown in a form on a free port, in its own working folder, with some settings changed.
	/// </summary>
	public sealed class ShownWindow : IDisposable
	{
		public readonly WorkFolder Folder = new WorkFolder();
		public readonly Form Form = new Form();
		public readonly TFTPWindow Window;
		public readonly int Port;

		public ShownWindow(params string[] settings)
		{
			using (UdpClient free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				Port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
			}
			TFTPWindow.port = Port;
			Window = new TFTPWindow();
			for (int i = 0; i < settings.Length; i += 2)
			{
				Set(settings[i], settings[i + 1]);
			}
			Window.Optionswindow.configoptions();
			Form.Controls.Add(Window);
			Form.Show();
		}

		public IPEndPoint Server { get { return new IPEndPoint(IPAddress.Loopback, Port); } }

		/// <summary>Changes one element of the config file.</summary>
		public void Set(string element, string value)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Window.confdir + Window.configname);
			doc.GetElementsByTagName(element)[0].InnerText = value;
			doc.Save(Window.confdir + Window.configname);
		}

		public void Start()
		{
			Window.BOpens.PerformClick();
			Assert.False(Window.sclosed);
			// The listening thread binds its own socket a moment later
			Pump.Until(() => Window.s != null && Window.s.IsBound);
		}

		public void Dispose()
		{
			if (!Window.sclosed)
			{
				Window.Open_close_server();
			}
			// Lets the last retry timers run while the window can still answer them
			Pump.For(1200);
			Form.Dispose();
			Folder.Dispose();
		}
	}

	/// <summary>
	/// A UDP socket on 127.0.0.1 playing a TFTP client, or the remote TFTP server.
	/// </summary>
	public sealed class Peer : IDisposable
	{
		public readonly UdpClient Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		public IPEndPoint Last;

		public int Port { get { return ((IPEndPoint)Udp.Client.LocalEndPoint).Port; } }
		public string Name { get { return Udp.Client.LocalEndPoint.ToString(); } }

		public byte[] Receive()
		{
			Pump.Until(() => Udp.Available > 0);
			return Udp.Receive(ref Last);
		}

		/// <summary>Sends to the given end point, or to where the last packet came from.</summary>
		public void Send(byte[] packet, IPEndPoint to = null)
		{
			Udp.Send(packet, packet.Length, to ?? Last);
		}

		public static byte[] Rrq(string file, params string[] options)
		{
			List<string> fields = new List<string> { file, "octet" };
			fields.AddRange(options);
			return Packet(1, fields.ToArray());
		}

		public static byte[] Oack(string blksize)
		{
			return Packet(6, "blksize", blksize);
		}

		private static byte[] Packet(byte opcode, params string[] fields)
		{
			List<byte> packet = new List<byte> { 0, opcode };
			foreach (string field in fields)
			{
				packet.AddRange(Encoding.ASCII.GetBytes(field));
				packet.Add(0);
			}
			return packet.ToArray();
		}

		public static byte[] Ack(int block)
		{
			return new byte[] { 0, 4, (byte)(block >> 8), (byte)block };
		}

		public static byte[] Data(int block, byte[] content, int offset, int count)
		{
			byte[] packet = new byte[count + 4];
			packet[1] = 3;
			packet[2] = (byte)(block >> 8);
			packet[3] = (byte)block;
			Array.Copy(content, offset, packet, 4, count);
			return packet;
		}

		public static byte[] Error(int code, string message)
		{
			List<byte> packet = new List<byte> { 0, 5, 0, (byte)code };
			packet.AddRange(Encoding.ASCII.GetBytes(message));
			packet.Add(0);
			return packet.ToArray();
		}

		/// <summary>The NUL-separated text fields of a request, OACK or error, after the opcode.</summary>
		public static string[] Fields(byte[] packet, int start = 2)
		{
			return Encoding.ASCII.GetString(packet, start, packet.Length - start).TrimEnd('\0').Split('\0');
		}

		public static byte[] Content(int length)
		{
			byte[] content = new byte[length];
			new Random(length).NextBytes(content);
			return content;
		}

		public void Dispose()
		{
			Udp.Close();
		}
	}
}
