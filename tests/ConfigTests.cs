/*
 * Checks that the first TFTPWindow writes a configuration file with default settings and that a
 * later window reads Rectrans back into its toolbar and options.
 */
using System.IO;
using Xunit;

namespace TFTP_Server.Tests
{
	public class ConfigTests
	{
		[Fact]
		public void FirstStartWritesDefaultsAndLaterStartSetsToolbarFromTrafficMode()
		{
			using (new WorkFolder())
			{
				TFTPWindow first = new TFTPWindow();
				string file = first.confdir + first.configname;
				Assert.True(File.Exists(file));
				Assert.Equal("C:\\", first.get_element("TFTPDir"));
				Assert.Equal("No", first.get_element("pnegotiation"));
				Assert.Equal("5", first.get_element("maxconex"));
				Assert.Equal("10", first.get_element("WaitT"));
				Assert.Equal("2", first.get_element("Rectrans"));
				Assert.Equal("512", first.get_element("PackageSize"));

				// The edit swaps the raw XML text, so it depends on the first start having written
				// that element exactly so.
				File.WriteAllText(file, File.ReadAllText(file).Replace("<Rectrans>2</Rectrans>", "<Rectrans>1</Rectrans>"));
				TFTPWindow receiveOnly = new TFTPWindow();
				Assert.False(receiveOnly.BOpens.Enabled);
				Assert.True(receiveOnly.Optionswindow.RBRec.Checked);
			}
		}
	}
}
