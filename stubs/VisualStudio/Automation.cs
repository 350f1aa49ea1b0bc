// Stand-in for the Visual Studio host (not Visual Studio): the plain objects behind the
// automation interfaces (DTE2, AddIn, Commands, CommandBars, Windows2, DTEEvents) that the
// add-in calls. Only the members the add-in uses are here; Proxy forwards to them by name.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudioStub
{
	/// <summary>
	/// This stub always reports locale 1033, whereas Visual Studio reports the locale it runs
	/// under.
	/// </summary>
	public class HostDte : HostObject
	{
		protected override Type Face { get { return typeof(DTE2); } }

		public HostDte(string version, Form mainWindow)
		{
			Version = version;
			Commands = new HostCommands();
			CommandBars = new HostCommandBars(this);
			Windows = new HostWindows(mainWindow);
			Events = new HostEvents();
		}

		public string Version { get; private set; }
		public int LocaleID { get { return 1033; } }
		public HostCommands Commands { get; private set; }
		public HostCommandBars CommandBars { get; private set; }
		public HostWindows Windows { get; private set; }
		public HostEvents Events { get; private set; }
	}

	public class HostAddIn : HostObject
	{
		protected override Type Face { get { return typeof(AddIn); } }

		public HostAddIn(string progID)
		{
			ProgID = progID;
		}

		public string ProgID { get; private set; }
	}

	public class HostEvents : HostObject
	{
		protected override Type Face { get { return typeof(Events); } }

		public HostEvents()
		{
			DTEEvents = new HostDteEvents();
		}

		public HostDteEvents DTEEvents { get; private set; }
	}

	public class HostDteEvents : HostObject
	{
		protected override Type Face { get { return typeof(DTEEvents); } }

		public event _dispDTEEvents_OnBeginShutdownEventHandler OnBeginShutdown;

		/// <summary>Raised by the host as it starts to close.</summary>
		public void RaiseBeginShutdown()
		{
			if (OnBeginShutdown != null)
			{
				OnBeginShutdown();
			}
		}
	}

	public class HostCommands : HostObject
	{
		protected override Type Face { get { return typeof(Commands); } }

		public readonly List<HostCommand> All = new List<HostCommand>();

		/// <summary>
		/// The tooltip, bitmap, button style, context GUIDs and disabled flags are ignored in this
		/// stub, while Visual Studio applies them to the new command.
		/// </summary>
		public HostCommand AddNamedCommand(object addInInstance, string name, string buttonText, string tooltip, bool msoButton, int bitmap, ref object[] contextUIGUIDs, int disabledFlags)
		{
			string fullName = ((HostAddIn)addInInstance).ProgID + "." + name;
			if (Find(fullName) != null)
			{
				throw new ArgumentException("A command named " + fullName + " already exists.");
			}
			HostCommand command = new HostCommand(this, fullName, buttonText);
			All.Add(command);
			return command;
		}

		/// <summary>
		/// Only a command name is looked up here and the id is ignored; Visual Studio also takes a
		/// GUID string together with that id.
		/// </summary>
		public HostCommand Item(object index, int id)
		{
			HostCommand command = Find(index as string);
			if (command == null)
			{
				throw new ArgumentException("No command named " + index);
			}
			return command;
		}

		private HostCommand Find(string name)
		{
			return All.Find(delegate(HostCommand c) { return c.Name == name; });
		}
	}

	public class HostCommand : HostObject
	{
		protected override Type Face { get { return typeof(Command); } }

		private readonly HostCommands owner;

		public HostCommand(HostCommands owner, string name, string buttonText)
		{
			this.owner = owner;
			Name = name;
			ButtonText = buttonText;
		}

		public string Name { get; private set; }
		public string ButtonText { get; private set; }

		public void Delete()
		{
			owner.All.Remove(this);
		}

		/// <summary>Puts a button for this command at the 1-based position of the bar.</summary>
		public object AddControl(object owner, int position)
		{
			HostControl button = ((HostCommandBar)owner).Controls.Insert(MsoControlType.msoControlButton, position);
			button.Caption = ButtonText;
			button.Command = this;
			return button;
		}
	}

	public class HostCommandBars : HostObject
	{
		protected override Type Face { get { return typeof(Microsoft.VisualStudio.CommandBars.CommandBars); } }

		public readonly List<HostCommandBar> All = new List<HostCommandBar>();
		private readonly object application;

		public HostCommandBars(object application)
		{
			this.application = application;
			HostCommandBar menuBar = new HostCommandBar(this, "MenuBar", application);
			All.Add(menuBar);
			// Here the menu bar holds only File, Tools and Help, far fewer menus than Visual
			// Studio's.
			foreach (string caption in new string[] { "File", "Tools", "Help" })
			{
				HostControl popup = menuBar.Controls.Insert(MsoControlType.msoControlPopup, menuBar.Controls.Count + 1);
				popup.Caption = caption;
				popup.CommandBar.Name = caption;
			}
		}

		public HostCommandBar this[object index]
		{
			get
			{
				HostCommandBar bar = All.Find(delegate(HostCommandBar b) { return b.Name == index as string; });
				if (bar == null)
				{
					throw new ArgumentException("No command bar named " + index);
				}
				return bar;
			}
		}

		/// <summary>Makes a new toolbar.</summary>
		public HostCommandBar Add(object name, object position, object menuBar, object temporary)
		{
			// The position, menu-bar and temporary arguments are ignored in this stub; Visual
			// Studio uses them to place the bar and to decide whether it lasts past the session.
			HostCommandBar bar = new HostCommandBar(this, name as string, application);
			All.Add(bar);
			return bar;
		}
	}

	public class HostCommandBar : HostObject
	{
		protected override Type Face { get { return typeof(Microsoft.VisualStudio.CommandBars.CommandBar); } }

		public HostCommandBar(HostCommandBars bars, string name, object parent)
		{
			Name = name;
			Parent = parent;
			Controls = new HostControls(bars, this);
		}

		public string Name { get; set; }
		public bool Visible { get; set; }
		public object Parent { get; private set; }
		public HostControls Controls { get; private set; }
	}

	public class HostControls : HostObject
	{
		protected override Type Face { get { return typeof(CommandBarControls); } }

		public readonly List<HostControl> All = new List<HostControl>();
		private readonly HostCommandBars bars;
		private readonly HostCommandBar bar;

		public HostControls(HostCommandBars bars, HostCommandBar bar)
		{
			this.bars = bars;
			this.bar = bar;
		}

		public int Count { get { return All.Count; } }

		/// <summary>A control by caption or by 1-based index.</summary>
		public HostControl this[object index]
		{
			get
			{
				HostControl control = index is int ? All[(int)index - 1] : All.Find(delegate(HostControl c) { return c.Caption == index as string; });
				if (control == null)
				{
					throw new ArgumentException("No control " + index);
				}
				return control;
			}
		}

		public HostControl Add(object type, object id, object parameter, object before, object temporary)
		{
			return Insert((MsoControlType)(type is MsoControlType ? type : MsoControlType.msoControlButton), before is int ? (int)before : All.Count + 1);
		}

		/// <summary>Puts a new control at the 1-based position; a popup gets its own bar.</summary>
		public HostControl Insert(MsoControlType type, int position)
		{
			HostControl control = new HostControl(bar);
			if (type == MsoControlType.msoControlPopup)
			{
				control.CommandBar = new HostCommandBar(bars, "", control.AsInterface);
				bars.All.Add(control.CommandBar);
			}
			All.Insert(Math.Max(0, Math.Min(position - 1, All.Count)), control);
			return control;
		}
	}

	public class HostControl : HostObject
	{
		protected override Type Face { get { return typeof(CommandBarControl); } }

		private readonly HostCommandBar bar;

		public HostControl(HostCommandBar bar)
		{
			this.bar = bar;
			Visible = true;
		}

		public string Caption { get; set; }
		public bool BeginGroup { get; set; }
		public MsoButtonStyle Style { get; set; }
		public bool Visible { get; set; }
		public HostCommandBar CommandBar { get; set; }
		public HostCommand Command { get; set; }
		public int Index { get { return bar.Controls.All.IndexOf(this) + 1; } }

		public void Delete(object temporary)
		{
			bar.Controls.All.Remove(this);
		}
	}

	public class HostWindows : HostObject
	{
		protected override Type Face { get { return typeof(Windows2); } }

		private readonly Form mainWindow;

		public HostWindows(Form mainWindow)
		{
			this.mainWindow = mainWindow;
		}

		/// <summary>Creates the named user control docked in a tool-window form owned by the main window.</summary>
		public HostWindow CreateToolWindow2(object addIn, string assembly, string className, string caption, string guidPosition, ref object controlObject)
		{
			// The control opens in a separate form owned by the main window and guidPosition is
			// ignored, whereas Visual Studio docks it in a tool window identified by that GUID.
			Control control = (Control)Assembly.LoadFrom(assembly).CreateInstance(className);
			Form form = new Form();
			form.Text = caption;
			form.Owner = mainWindow;
			form.ClientSize = control.Size;
			control.Dock = DockStyle.Fill;
			form.Controls.Add(control);
			// As in Visual Studio, closing a tool window only hides it
			form.FormClosing += delegate(object sender, FormClosingEventArgs e)
			{
				if (e.CloseReason == CloseReason.UserClosing)
				{
					e.Cancel = true;
					form.Hide();
				}
			};
			controlObject = control;
			return new HostWindow(form);
		}
	}

	public class HostWindow : HostObject
	{
		protected override Type Face { get { return typeof(Window); } }

		private readonly Form form;

		public HostWindow(Form form)
		{
			this.form = form;
		}

		public bool Visible
		{
			get { return form.Visible; }
			set { form.Visible = value; }
		}
	}
}
