/*
 * Drives the client side of the TFTP window against a Peer that plays the remote server. Each test
 * clicks BGetFile and answers the read request by hand with OACK, DATA or ERROR packets. It then
 * checks the acknowledgements sent back, the status and size cells of DGClient, and the file
 * written under C:\.
 */
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace TFTP_Server.Tests
{
	public class ClientTests
	{
		/// <summary>A window that may receive, set to get remote.bin from the given remote server.</summary>
		static ShownWindow Window(Peer remote, string packageSize)
		{
			// The server port is the Peer's own, so the read request goes to the test; PackageSize
			// decides whether a blksize option is asked for.
			ShownWindow w = new ShownWindow("Rectrans", "3", "ServerIP", "127.0.0.1", "ServerPort", remote.Port.ToString(), "RemoteFile", "remote.bin", "PackageSize", packageSize);
			w.Start();
			return w;
		}

		/// <summary>Runs a Get of one short block from the remote server to its end.</summary>
		static void CompleteGetOfOneBlock(ShownWindow w, Peer remote, byte[] content)
		{
			w.Window.BGetFile.PerformClick();
			remote.Receive();
			// 100 bytes is below the 512 block size the callers use, so this one DATA packet is
			// the last and the client acknowledges it and completes.
			remote.Send(Peer.Data(1, content, 0, 100));
			remote.Receive();
			Pump.Until(() => "Completed".Equals(w.Window.DGClient[3, 0].Value));
		}

		[Fact]
		public void GetsRemoteFileWithNegotiatedBlockSize()
		{
			using (Peer remote = new Peer())
			using (ShownWindow w = Window(remote, "1024"))
			{
				byte[] content = Peer.Content(2047);
				w.Window.BGetFile.PerformClick();
				Assert.Equal(new[] { "remote.bin", "octet", "blksize", "1024" }, Peer.Fields(remote.Receive()));
				Assert.Equal(w.Port, remote.Last.Port);
				remote.Send(Peer.Oack("1024"));
				// After an OACK the client acknowledges block 0 before any data is sent.
				Assert.Equal(Peer.Ack(0), remote.Receive());
				remote.Send(Peer.Data(1, content, 0, 1024));
				Assert.Equal(Peer.Ack(1), remote.Receive());
				// A last block of 1023 bytes, one short of the block size
				remote.Send(Peer.Data(2, content, 1024, 1023));
				Assert.Equal(Peer.Ack(2), remote.Receive());

				Pump.Until(() => "Completed".Equals(w.Window.DGClient[3, 0].Value));
				Assert.Equal("2047 bytes", w.Window.DGClient[4, 0].Value);
				Assert.Equal(content, File.ReadAllBytes("C:\\remote.bin"));
			}
		}

		[Fact]
		public void TakesTheBlockSizeTheRemoteServerAcknowledges()
		{
			using (Peer remote = new Peer())
			using (Peer other = new Peer())
			using (ShownWindow w = Window(remote, "1024"))
			{
				byte[] content = Peer.Content(612);
				w.Window.BGetFile.PerformClick();
				remote.Receive();
				// The server offers 512 bytes for the 1024 asked
				remote.Send(Peer.Oack("512"));
				Assert.Equal(Peer.Ack(0), remote.Receive());
				// Blocks now follow the accepted 512: one full block of 512 and a short one of 100
				// make the 612 bytes.
				remote.Send(Peer.Data(1, content, 0, 512));
				Assert.Equal(Peer.Ack(1), remote.Receive());
				remote.Send(Peer.Data(2, content, 512, 100));
				Assert.Equal(Peer.Ack(2), remote.Receive());
				Pump.Until(() => "Completed".Equals(w.Window.DGClient[3, 0].Value));
				Assert.Equal(content, File.ReadAllBytes("C:\\remote.bin"));

				// A block size that is not a number counts as none: the default 512
				w.Set("ServerPort", other.Port.ToString());
				w.Set("RemoteFile", "second.bin");
				Pump.Until(() => w.Window.BGetFile.Enabled);
				w.Window.BGetFile.PerformClick();
				other.Receive();
				other.Send(Peer.Oack("abc"));
				Assert.Equal(Peer.Ack(0), other.Receive());
				other.Send(Peer.Data(1, content, 0, 100));
				Assert.Equal(Peer.Ack(1), other.Receive());
				// With the 512 default, the 100-byte block is short and ends the second download,
				// which has its own row 1.
				Pump.Until(() => "Completed".Equals(w.Window.DGClient[3, 1].Value));
			}
		}

		[Fact]
		public void GetsRemoteFileOfOneShortBlock()
		{
			using (Peer remote = new Peer())
			using (ShownWindow w = Window(remote, "512"))
			{
				byte[] content = Peer.Content(511);
				w.Window.BGetFile.PerformClick();
				// At PackageSize 512 the request has no options, so no OACK comes and the first
				// DATA block is answered with an ack of 1; 511 bytes is short and ends it.
				Assert.Equal(new[] { "remote.bin", "octet" }, Peer.Fields(remote.Receive()));
				remote.Send(Peer.Data(1, content, 0, 511));
				Assert.Equal(Peer.Ack(1), remote.Receive());

				Pump.Until(() => "Completed".Equals(w.Window.DGClient[3, 0].Value));
				Assert.Equal(content, File.ReadAllBytes("C:\\remote.bin"));
			}
		}

		[Fact]
		public void ShowsErrorFromRemoteServer()
		{
			using (Peer remote = new Peer())
			using (ShownWindow w = Window(remote, "512"))
			{
				w.Window.BGetFile.PerformClick();
				remote.Receive();
				remote.Send(Peer.Error(1, "File not found"));

				// The row count is checked too, so the error must update the existing row rather
				// than add one.
				Pump.Until(() => w.Window.DGClient.Rows.Count == 1 && "Error".Equals(w.Window.DGClient[3, 0].Value));
				Assert.Equal(remote.Name, w.Window.DGClient[1, 0].Value);
				Assert.False(File.Exists("C:\\remote.bin"));
				Assert.True(w.Window.BGetFile.Enabled);
			}
		}

		[Fact]
		public void ServedClientErrorAfterGetGoesToItsServerRow()
		{
			using (Peer remote = new Peer())
			using (Peer client = new Peer())
			using (ShownWindow w = Window(remote, "512"))
			{
				byte[] content = Peer.Content(600);
				CompleteGetOfOneBlock(w, remote, content);

				File.WriteAllBytes("C:\\served.bin", content);
				// The client peer reads served.bin from the window's own server, then fails it
				// with error code 0.
				client.Send(Peer.Rrq("served.bin"), w.Server);
				client.Receive();
				client.Send(Peer.Error(0, "Disk full"));

				Pump.Until(() => w.Window.DS.Rows.Count == 1 && "Error".Equals(w.Window.DS[3, 0].Value));
				Assert.Contains("Disk full", Pump.Get<TextBox>(w.Window, "ELog").Text);
				// The served transfer's error lands in the DS grid and leaves the finished Get row
				// unchanged.
				Assert.Equal("Completed", w.Window.DGClient[3, 0].Value);
			}
		}

		[Fact]
		public void SortingKeepsWaitingDownloadUpdatingItsOwnRow()
		{
			using (Peer first = new Peer())
			using (Peer waiting = new Peer())
			using (ShownWindow w = Window(first, "512"))
			{
				byte[] content = Peer.Content(600);
				CompleteGetOfOneBlock(w, first, content);

				w.Set("ServerPort", waiting.Port.ToString());
				w.Set("RemoteFile", "second.bin");
				Pump.Until(() => w.Window.BGetFile.Enabled);
				w.Window.BGetFile.PerformClick();
				waiting.Receive();
				// A full 512-byte block does not end the download, so it stays waiting for block
				// 2.
				waiting.Send(Peer.Data(1, content, 0, 512));
				Assert.Equal(Peer.Ack(1), waiting.Receive());
				Pump.Until(() => w.Window.DGClient[3, 1].Value.ToString().StartsWith("Waiting"));

				// Puts the waiting download on the first row
				w.Window.DGClient.Sort(w.Window.DGClient.Columns[1], string.CompareOrdinal(waiting.Name, first.Name) > 0 ? ListSortDirection.Descending : ListSortDirection.Ascending);
				Assert.Equal(waiting.Name, w.Window.DGClient[1, 0].Value);
				string before = w.Window.DGClient[3, 0].Value.ToString();
				// A new value on row 0 shows the status refresh follows the download to its sorted
				// row.
				Pump.Until(() => !before.Equals(w.Window.DGClient[3, 0].Value));
				Assert.StartsWith("Waiting... ", w.Window.DGClient[3, 0].Value.ToString());
				Assert.Equal("Completed", w.Window.DGClient[3, 1].Value);

				// 512 + 88 = 600 bytes; the 88-byte block is short, so this ends the waiting
				// download.
				waiting.Send(Peer.Data(2, content, 512, 88));
				Pump.Until(() => "Completed".Equals(w.Window.DGClient[3, 0].Value));
				Assert.Equal(content, File.ReadAllBytes("C:\\second.bin"));
			}
		}
	}
}
