// Stand-in for the Visual Studio host (not Visual Studio). It does only the host's part for an
// add-in: reads the .AddIn file, creates the add-in, hands it the automation objects, shows a main
// window whose menus and toolbars mirror the command bars, and runs the add-in's lifecycle.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using EnvDTE;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudioStub
{
	public class Host
	{
		public readonly Form MainWindow = new Form();
		public readonly HostDte Dte;
		public readonly HostAddIn AddInInstance;
		public readonly IDTExtensibility2 AddIn;

		/// <summary>Reads the .AddIn file and creates the add-in that it names.</summary>
		public Host(string addInFile)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(addInFile);
			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("a", "http://schemas.microsoft.com/AutomationExtensibility");
			string version = doc.SelectSingleNode("//a:HostApplication/a:Version", ns).InnerText;
			string assembly = doc.SelectSingleNode("//a:Addin/a:Assembly", ns).InnerText;
			string className = doc.SelectSingleNode("//a:Addin/a:FullClassName", ns).InnerText;

			MainWindow.Text = "Microsoft Visual Studio " + version + " (stand-in)";
			MainWindow.Width = 800;
			MainWindow.Height = 500;
			Dte = new HostDte(version, MainWindow);
			AddInInstance = new HostAddIn(className);
			string folder = Path.GetDirectoryName(Path.GetFullPath(addInFile));
			// The add-in's own references are found beside it, whatever version they are asked for
			AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs e)
			{
				string file = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
				return File.Exists(file) ? Assembly.LoadFrom(file) : null;
			};
			AddIn = (IDTExtensibility2)Assembly.LoadFrom(Path.Combine(folder, assembly)).CreateInstance(className);
		}

		/// <summary>Loads the add-in as at the host's start, then mirrors the command bars.</summary>
		public void Start()
		{
			Array custom = new object[0];
			AddIn.OnConnection(Dte.AsInterface, ext_ConnectMode.ext_cm_Startup, AddInInstance.AsInterface, ref custom);
			AddIn.OnStartupComplete(ref custom);
			MenuStrip menu = new MenuStrip();
			foreach (HostControl control in Dte.CommandBars["MenuBar"].Controls.All)
			{
				menu.Items.Add(MenuItem(control));
			}
			foreach (HostCommandBar bar in Dte.CommandBars.All)
			{
				if (bar.Visible && bar.Parent == Dte)
				{
					ToolStrip strip = new ToolStrip();
					foreach (HostControl control in bar.Controls.All)
					{
						strip.Items.Add(Button(control));
					}
					MainWindow.Controls.Add(strip);
				}
			}
			MainWindow.Controls.Add(menu);
			MainWindow.MainMenuStrip = menu;
			MainWindow.FormClosing += delegate { Shutdown(); };
		}

		/// <summary>Closes the host: raises the shutdown event, then unloads the add-in.</summary>
		public void Shutdown()
		{
			Array custom = new object[0];
			Dte.Events.DTEEvents.RaiseBeginShutdown();
			AddIn.OnBeginShutdown(ref custom);
			AddIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
		}

		/// <summary>Asks the add-in for the command's status and runs it when it is enabled.</summary>
		public void Run(HostCommand command)
		{
			IDTCommandTarget target = (IDTCommandTarget)AddIn;
			vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
			object text = null, varIn = null, varOut = null;
			bool handled = false;
			target.QueryStatus(command.Name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
			if ((status & vsCommandStatus.vsCommandStatusEnabled) != 0)
			{
				target.Exec(command.Name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
			}
		}

		private ToolStripMenuItem MenuItem(HostControl control)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(control.Caption);
			if (control.CommandBar != null)
			{
				foreach (HostControl child in control.CommandBar.Controls.All)
				{
					item.DropDownItems.Add(MenuItem(child));
				}
			}
			Hook(item, control);
			return item;
		}

		private ToolStripButton Button(HostControl control)
		{
			ToolStripButton button = new ToolStripButton(control.Caption);
			button.ToolTipText = control.Caption;
			Hook(button, control);
			return button;
		}

		private void Hook(ToolStripItem item, HostControl control)
		{
			if (control.Command != null)
			{
				item.Click += delegate { Run(control.Command); };
			}
		}

		[STAThread]
		public static void Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: VisualStudio.exe PATH/TO/ADDIN.AddIn");
				Environment.Exit(2);
			}
			Application.EnableVisualStyles();
			Host host = new Host(args[0]);
			host.Start();
			Application.Run(host.MainWindow);
			Environment.Exit(0);
		}
	}
}
