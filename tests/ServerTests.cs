/*
 * Drives the serving side of the TFTP window with a Peer acting as client: files are written under
 * C:\, a read request is sent to w.Server, and the tests check the packets that come back and the
 * status, size and name cells of the DS grid. ReceiveFile plays the client's part of a transfer,
 * acknowledging each block until a short one.
 */
using System.IO;
using System.Net;
using System.Windows.Forms;
using Xunit;

namespace TFTP_Server.Tests
{
	public class ServerTests
	{
		/// <summary>Reads DATA blocks, acknowledging each, until a short block ends the file.</summary>
		static byte[] ReceiveFile(Peer peer, int blockSize)
		{
			MemoryStream received = new MemoryStream();
			for (int block = 1; ; block++)
			{
				byte[] data = peer.Receive();
				Assert.Equal(3, data[1]);
				// The block number is the big-endian pair of bytes 2 and 3, so bytes 0x01 0x02
				// give 258; the payload starts at byte 4.
				Assert.Equal(block, data[2] << 8 | data[3]);
				received.Write(data, 4, data.Length - 4);
				peer.Send(Peer.Ack(block));
				// A payload shorter than blockSize is the last, so a file whose size is a whole
				// number of blocks is only finished by an empty block.
				if (data.Length - 4 < blockSize)
				{
					return received.ToArray();
				}
			}
		}

		[Fact]
		public void ServesFileOfSeveralBlocks()
		{
			using (ShownWindow w = new ShownWindow())
			using (Peer client = new Peer())
			{
				byte[] content = Peer.Content(1300);
				File.WriteAllBytes("C:\\file.bin", content);
				w.Start();
				client.Send(Peer.Rrq("file.bin"), w.Server);
				// 1300 bytes come as 512, 512 and a short 276.
				Assert.Equal(content, ReceiveFile(client, 512));
				Pump.Until(() => "Completed".Equals(w.Window.DS[3, 0].Value));
				Assert.Equal(client.Name, w.Window.DS[1, 0].Value);
				Assert.Equal("1300 bytes", w.Window.DS[4, 0].Value);
			}
		}

		[Fact]
		public void NegotiatesBlockSizeWhenAllowed()
		{
			using (ShownWindow w = new ShownWindow("pnegotiation", "Yes"))
			using (Peer client = new Peer())
			{
				byte[] content = Peer.Content(1500);
				File.WriteAllBytes("C:\\file.bin", content);
				w.Start();
				client.Send(Peer.Rrq("file.bin", "blksize", "1024"), w.Server);
				byte[] oack = client.Receive();
				// 2 bytes of opcode, 8 for blksize with its zero byte, and 5 for 1024 with its
				// zero byte make 15.
				Assert.Equal(15, oack.Length);
				Assert.Equal(6, oack[1]);
				Assert.Equal(new[] { "blksize", "1024" }, Peer.Fields(oack));
				client.Send(Peer.Ack(0));
				Assert.Equal(content, ReceiveFile(client, 1024));
				Pump.Until(() => "Completed".Equals(w.Window.DS[3, 0].Value));

				// A block size above the largest that TFTP allows is answered with that largest
				client.Send(Peer.Rrq("file.bin", "blksize", "100000"), w.Server);
				Assert.Equal(new[] { "blksize", "65464" }, Peer.Fields(client.Receive()));
				client.Send(Peer.Ack(0));
				// The 1500-byte file fits in one block of 65464, so a single short block carries
				// it all.
				Assert.Equal(content, ReceiveFile(client, 65464));
			}
		}

		[Fact]
		public void AnswersMissingAndEmptyFilesWithErrors()
		{
			using (ShownWindow w = new ShownWindow())
			using (Peer client = new Peer())
			{
				File.WriteAllBytes("C:\\empty.bin", new byte[0]);
				w.Start();
				client.Send(Peer.Rrq("missing.bin"), w.Server);
				byte[] error = client.Receive();
				// Opcode 5 is an error packet; here its code is 1.
				Assert.Equal(new byte[] { 0, 5, 0, 1 }, new[] { error[0], error[1], error[2], error[3] });
				Assert.Equal("File not found", Peer.Fields(error, 4)[0]);

				client.Send(Peer.Rrq("empty.bin"), w.Server);
				error = client.Receive();
				Assert.Equal(9, error[3]);
				Assert.Equal("File size is 0 bytes", Peer.Fields(error, 4)[0]);
				Pump.Until(() => w.Window.DS.Rows.Count == 2);
				Assert.Equal("Error", w.Window.DS[3, 0].Value);
				Assert.Equal("Error", w.Window.DS[3, 1].Value);

				// The progress of the empty file's row is refreshed without dividing by its size
				TFTP_Server.client served = new TFTP_Server.client(client.Last, w.Window);
				// Row 1 is the empty file's row, and timeout_Callback is called directly with
				// null.
				served.tableind = 1;
				served.timeout_Callback(null);
				Assert.Equal("0 %", served.percent);
			}
		}

		[Fact]
		public void StartsAndStopsTheServer()
		{
			using (ShownWindow w = new ShownWindow())
			using (Peer client = new Peer())
			{
				ToolStripStatusLabel status = Pump.Get<ToolStripStatusLabel>(w.Window, "LStatus");
				w.Start();
				Assert.Equal("Server Running", status.Text);
				client.Send(Peer.Rrq("missing.bin"), w.Server);
				Assert.Equal(5, client.Receive()[1]);

				w.Window.BOpens.PerformClick();
				Assert.True(w.Window.sclosed);
				Assert.Equal("Server Stopped", status.Text);
				client.Send(Peer.Rrq("missing.bin"), w.Server);
				// After stopping, the request goes unanswered: once the pump has run, nothing has
				// arrived at the client's socket.
				Pump.For(500);
				Assert.Equal(0, client.Udp.Available);
			}
		}

		[Fact]
		public void CancelsRunningTransfer()
		{
			using (ShownWindow w = new ShownWindow())
			using (Peer client = new Peer())
			{
				File.WriteAllBytes("C:\\file.bin", Peer.Content(2000));
				w.Start();
				client.Send(Peer.Rrq("file.bin"), w.Server);
				// The client does not acknowledge block 1, so the 2000-byte transfer stays running
				// when it is canceled.
				Assert.Equal(3, client.Receive()[1]);
				Pump.Until(() => w.Window.DS.Rows.Count == 1);

				Pump.Get<ToolStripButton>(w.Window, "BCancel").PerformClick();
				byte[] error = client.Receive();
				Assert.Equal(5, error[1]);
				// Canceling sends the client an error with code 10 and removes the connection from
				// connex.
				Assert.Equal(10, error[3]);
				Assert.Equal("Canceled", w.Window.DS[3, 0].Value);
				Assert.Empty(w.Window.connex);
			}
		}

		[Fact]
		public void ClearingDeadConnectionsKeepsTheLiveOne()
		{
			using (ShownWindow w = new ShownWindow())
			using (Peer done = new Peer())
			using (Peer live = new Peer())
			{
				File.WriteAllBytes("C:\\file.bin", Peer.Content(700));
				w.Start();
				done.Send(Peer.Rrq("file.bin"), w.Server);
				// 700 bytes come as 512 and 188, so this transfer finishes, while live below only
				// takes block 1.
				ReceiveFile(done, 512);
				Pump.Until(() => "Completed".Equals(w.Window.DS[3, 0].Value));
				live.Send(Peer.Rrq("file.bin"), w.Server);
				live.Receive();
				Pump.Until(() => w.Window.DS.Rows.Count == 2);

				Pump.Get<ToolStripButton>(w.Window, "BClearList").PerformClick();
				Assert.Equal(1, w.Window.DS.Rows.Count);
				Assert.Equal(live.Name, w.Window.DS[1, 0].Value);
				Assert.Equal("Sending ...", w.Window.DS[3, 0].Value);
				live.Send(Peer.Ack(1));
				Assert.Equal(2, live.Receive()[3]);
				live.Send(Peer.Ack(2));
				Pump.Until(() => "Completed".Equals(w.Window.DS[3, 0].Value));
			}
		}

		[Fact]
		public void SavesLogWithHeaderAndClearsIt()
		{
			using (ShownWindow w = new ShownWindow())
			{
				TextBox log = Pump.Get<TextBox>(w.Window, "ELog");
				w.Window.AddtextLog("Connection established with test");
				SaveFileDialog dialog = Pump.Get<SaveFileDialog>(w.Window, "SDLog");
				dialog.FileName = Path.Combine(w.Folder.Path, "log.txt");
				// The save handler is called directly with the dialog, so no dialog is shown.
				Pump.Call(w.Window, "SDLog_FileOk", dialog, new System.ComponentModel.CancelEventArgs());
				string[] lines = File.ReadAllLines(dialog.FileName);
				Assert.Equal("-------------------------------", lines[0]);
				Assert.StartsWith("TFTP Log: ", lines[1]);
				Assert.EndsWith(" - Connection established with test", lines[4]);

				// With the third tab selected, BClearList empties the log instead of the list.
				Pump.Get<TabControl>(w.Window, "TFTPTab").SelectedIndex = 2;
				Pump.Get<ToolStripButton>(w.Window, "BClearList").PerformClick();
				Assert.Equal("", log.Text);
			}
		}
	}
}
