/*
 * Checks that options set on the TFTPOptions dialog of a TFTPWindow survive a save and a reload,
 * and that a config file holding values the dialog rejects is put back on load. Each test runs
 * inside a WorkFolder, so the window writes and reads its config file in a fresh empty folder.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace TFTP_Server.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void SavedSettingsAreReadBackByANewDialog()
		{
			using (new WorkFolder())
			{
				TFTPWindow window = new TFTPWindow();
				TFTPOptions dialog = window.Optionswindow;
				dialog.RBRec.Checked = true;
				dialog.CBPNeg.Checked = true;
				dialog.CBNpackages.Checked = false;
				// Pump.Get reaches the dialog's private controls by reflection.
				Pump.Get<NumericUpDown>(dialog, "NCon").Value = 7;
				Pump.Get<NumericUpDown>(dialog, "NWait").Value = 3;
				Pump.Get<TextBox>(dialog, "EDir").Text = "C:\\tftp";
				Pump.Get<TextBox>(dialog, "EDir2").Text = "C:\\logs\\";
				Pump.Get<TextBox>(dialog, "TBIP").Text = "127.0.0.1";
				Pump.Get<TextBox>(dialog, "TBFileName").Text = "remote.bin";
				Pump.Get<TextBox>(dialog, "TBLocalFolder").Text = "C:\\in";
				Pump.Get<ComboBox>(dialog, "CBPackage").SelectedItem = "2048";
				// Editing the controls sets the changed flag, and save_changes clears it.
				Assert.True(dialog.changed);
				dialog.save_changes();
				Assert.False(dialog.changed);
				Assert.Equal(1, dialog.rectrans);
				Assert.Equal(7, dialog.max_conex);

				TFTPOptions again = new TFTPOptions(window);
				Assert.True(again.RBRec.Checked);
				Assert.True(again.CBPNeg.Checked);
				Assert.False(again.CBNpackages.Checked);
				Assert.Equal(7, Pump.Get<NumericUpDown>(again, "NCon").Value);
				Assert.Equal(3, again.retries);
				// Folder paths come back with a trailing backslash added, so "C:\\tftp" reads back
				// as "C:\\tftp\\". A path that already ends in one, like EDir2, stays as it was.
				Assert.Equal("C:\\tftp\\", again.tftp_path);
				Assert.Equal("C:\\logs\\", Pump.Get<TextBox>(again, "EDir2").Text);
				Assert.Equal("127.0.0.1", Pump.Get<TextBox>(again, "TBIP").Text);
				Assert.Equal("remote.bin", Pump.Get<TextBox>(again, "TBFileName").Text);
				Assert.Equal("C:\\in\\", Pump.Get<TextBox>(again, "TBLocalFolder").Text);
				Assert.Equal("2048", Pump.Get<ComboBox>(again, "CBPackage").SelectedItem);
				Assert.False(again.changed);
			}
		}

		[Fact]
		public void ConfigWithValueTheDialogCannotTakeIsReset()
		{
			using (new WorkFolder())
			{
				TFTPWindow first = new TFTPWindow();
				string file = first.confdir + first.configname;
				// Rewrites the file the first window created, putting 50 in maxconex and 3 in
				// Rectrans.
				File.WriteAllText(file, File.ReadAllText(file).Replace("<maxconex>5</maxconex>", "<maxconex>50</maxconex>").Replace("<Rectrans>2</Rectrans>", "<Rectrans>3</Rectrans>"));

				TFTPWindow window = new TFTPWindow();
				// The second window reads the file again and finds both elements back at the
				// values the first window wrote.
				Assert.Equal("5", window.get_element("maxconex"));
				Assert.Equal("2", window.get_element("Rectrans"));
				Assert.Equal(5, window.Optionswindow.max_conex);
				Assert.True(window.Optionswindow.RBTrans.Checked);
			}
		}
	}
}
