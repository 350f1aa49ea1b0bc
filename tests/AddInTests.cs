using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using VisualStudioStub;
using Xunit;

namespace TFTP_Server.Tests
{
	public class AddInTests
	{
		/// <summary>
		/// The add-in's saved window state lives here; deleting it before and after makes each run
		/// start from nothing.
		/// </summary>
		const string StateKey = "Software\\Fentetor\\VSAdd-ins\\8.0\\TFTP";

		[Fact]
		public void HostLoadsAddInRunsCommandRemembersWindowAndUnloads()
		{
			string addInFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TFTP_Server.AddIn");
			Registry.LocalMachine.DeleteSubKeyTree(StateKey, false);
			using (new WorkFolder())
			{
				Host host = new Host(addInFile);
				host.Start();
				HostCommand command = host.Dte.Commands.Item("TFTP_Server.Connect.TFTP_Server", -1);
				HostControl button = host.Dte.CommandBars["Fentetor Add-ins"].Controls[1];
				Assert.Same(command, button.Command);
				HostCommandBar menuBar = host.Dte.CommandBars["MenuBar"];
				HostControl menu = menuBar.Controls["Fentetor Add-ins"];
				Assert.Equal(menuBar.Controls["Tools"].Index + 1, menu.Index);
				Assert.Same(command, menu.CommandBar.Controls[1].Command);

				Form toolWindow = host.MainWindow.OwnedForms[0];
				Assert.False(toolWindow.Visible);
				host.Run(command);
				Assert.True(toolWindow.Visible);
				Assert.IsType<TFTPWindow>(toolWindow.Controls[0]);

				host.MainWindow.Show();
				host.MainWindow.Close();
				Assert.Equal(1, Registry.LocalMachine.OpenSubKey(StateKey).GetValue("Opened"));
				Assert.Equal(0, host.Dte.CommandBars["Fentetor Add-ins"].Controls.Count);

				Host again = new Host(addInFile);
				again.Start();
				// The second host finds Opened set to 1 and shows the tool window at start.
				Assert.True(again.MainWindow.OwnedForms[0].Visible);
				again.MainWindow.Dispose();
			}
			Registry.LocalMachine.DeleteSubKeyTree(StateKey, false);
		}
	}
}
