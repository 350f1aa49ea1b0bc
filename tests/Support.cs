using System;
using System.IO;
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
}
