using System;
using Microsoft.Win32;
using Microsoft.VisualStudio.CommandBars;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;
using stdole;


namespace TFTP_Server
{
	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
	public partial class Connect : IDTExtensibility2, IDTCommandTarget
	{
        // the actual tool window that refers to the user control Control1
        private Window toolWindow;
        
        //Declare the variables used in the class
		private DTE2 _applicationObject;
		private AddIn _addInInstance;
		private CommandBarControl stdCmdBarCtl;
		private CommandBarPopup myTemporaryCommandBarPopup;
		private Microsoft.VisualStudio.CommandBars.CommandBar myTemporaryCommandBar;
        private Microsoft.VisualStudio.CommandBars.CommandBars commandbars;
        private Microsoft.VisualStudio.CommandBars.CommandBar FentetorBar;
        private CommandBarButton cmdBarBtn;
        private Microsoft.VisualStudio.CommandBars.CommandBar menuCommandBar;
        private Microsoft.VisualStudio.CommandBars.CommandBar toolsCommandBar;
        private CommandBarControl toolsCommandBarControl;
        private int position;
        private Commands commands;
        private Command command;
        private object[] contextGUIDS;
        private DTEEvents VSEvents;

        
		/// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
		public Connect()
		{
		}

		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
            _applicationObject = (DTE2)application;
            _addInInstance = (AddIn)addInInst;
            commands = _applicationObject.Commands;
            commandbars = (Microsoft.VisualStudio.CommandBars.CommandBars)_applicationObject.CommandBars;
            contextGUIDS = new object[] { };

            // The host creates the TFTPWindow user control inside a new tool window
            object programmableObject = null;
            Windows2 windows2 = (Windows2)_applicationObject.Windows;
            this.toolWindow = windows2.CreateToolWindow2(_addInInstance, Assembly.GetExecutingAssembly().Location, "TFTP_Server.TFTPWindow", "TFTP Server", "{c88efb6d-e26e-4d23-a150-a86ccd16fd97}", ref programmableObject);

            // The window state is saved when the host shuts down
            VSEvents = _applicationObject.Events.DTEEvents;
            VSEvents.OnBeginShutdown += new _dispDTEEvents_OnBeginShutdownEventHandler(OnBeginShutdown);

            setAddinUI();
		}

        public void setAddinUI()
        {
            string toolsMenuName;
            try
            {
                //If you would like to move the command to a different menu, change the word "Tools" to the 
                //  English version of the menu. This code will take the culture, append on "Tools", and add the command to that menu.
                //  You can find a list of all the top-level menus in the file CommandBar.resx.
                ResourceManager resourceManager = new ResourceManager("TFTP_Server.CommandBar", Assembly.GetExecutingAssembly());
                // LocaleID is a Windows locale number. For example, 1033 gives "en", so the
                // resource looked up is "enTools".
                CultureInfo cultureInfo = new CultureInfo(_applicationObject.LocaleID);
                string resourceName = cultureInfo.TwoLetterISOLanguageName + "Tools";
                // The catch below also covers a failed culture lookup or a missing resource set,
                // and falls back to the English menu name.
                toolsMenuName = resourceManager.GetString(resourceName);             
            }
            catch
            {
                //We tried to find a localized version of the word Tools, but one was not found.
                //  Default to the en-US word, which may work for the current culture.
                toolsMenuName = "Tools";
            }

            //Place the command on the tools menu.
            //Find the MenuBar command bar, which is the top-level command bar holding all the main menu items:
            Microsoft.VisualStudio.CommandBars.CommandBar menuBarCommandBar = commandbars["MenuBar"];

            //Find the Tools command bar on the MenuBar command bar:
            CommandBarControl toolsControl = menuBarCommandBar.Controls[toolsMenuName];
            CommandBarPopup toolsPopup = (CommandBarPopup)toolsControl;

            try
            {
                //Make sure the command exists
                
                if (this.command == null)
                {
                    try
                    {
                        // AddNamedCommand throws when a command with this name is already
                        // registered, for example one left over from an earlier load. The catch
                        // below handles that case.
                        this.command = commands.AddNamedCommand(_addInInstance, "TFTP_Server", "TFTP Server", "Show TFTP Server", false, 1, ref contextGUIDS, (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled);
                    }
                    catch
                    {
                        // The full command name is the add-in's ProgID plus the short name,
                        // "TFTP_Server.Connect.TFTP_Server". Deleting it lets the next line
                        // register it again with the current settings.
                        commands.Item("TFTP_Server.Connect.TFTP_Server", -1).Delete();
                        this.command = commands.AddNamedCommand(_addInInstance, "TFTP_Server", "TFTP Server", "Show TFTP Server", false, 1, ref contextGUIDS, (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled);
                    }
                }

                try
                {
                    // The CommandBars indexer throws when no bar has this name, so the catch is
                    // the "not found" branch. The bar is only created there.
                    this.FentetorBar = commandbars["Fentetor Add-ins"];
                    this.FentetorBar.Visible = true;
                }
                catch
                {
                    // The last argument, true, makes the bar temporary. The host does not keep it
                    // between sessions, so it is looked up or rebuilt on every load.
                    this.FentetorBar = commandbars.Add("Fentetor Add-ins",MsoBarPosition.msoBarTop,Type.Missing,true) as Microsoft.VisualStudio.CommandBars.CommandBar;  
                    this.FentetorBar.Visible = true;
                }

                //Add the control:
                if (this.FentetorBar.Controls.Count == 0)
                {
                    stdCmdBarCtl = (CommandBarControl)command.AddControl(this.FentetorBar, 1);
                }
                else
                {
                    stdCmdBarCtl = (CommandBarControl)command.AddControl(this.FentetorBar, this.FentetorBar.Controls.Count + 1);
                }
                stdCmdBarCtl.BeginGroup = true;
                stdCmdBarCtl.Caption = "Show TFTP Server";
                // This cast assumes AddControl returned a button. The icon-only style hides the
                // caption on the toolbar.
                this.cmdBarBtn = (CommandBarButton)stdCmdBarCtl; 
                this.cmdBarBtn.Style = MsoButtonStyle.msoButtonIcon;   

                this.menuCommandBar = commandbars["MenuBar"];
                this.toolsCommandBar = commandbars["Tools"];

                CommandBarControl ctl;
                try
                {
                    // As with the toolbar, a failed lookup throws and falls into the catch, which
                    // builds the menu popup.
                    this.myTemporaryCommandBar = commandbars["Fentetor_Addins_Popup"];
                    ctl= (CommandBarControl)command.AddControl( this.myTemporaryCommandBar, 1);
                    ctl.BeginGroup = true;
                    this.FentetorBar.Visible = true;
                }
                catch
                {
                    // The Tools bar's Parent is the popup control that holds it on the menu bar.
                    // Its Index gives the menu's place, so the new popup lands right after Tools.
                    // For example, if Tools is at index 7, the popup goes in at 8.
                    this.toolsCommandBarControl = (CommandBarControl)this.toolsCommandBar.Parent;
                    
                    this.position = this.toolsCommandBarControl.Index + 1;

                    this.myTemporaryCommandBarPopup = (CommandBarPopup)this.menuCommandBar.Controls.Add(Microsoft.VisualStudio.CommandBars.MsoControlType.msoControlPopup, Type.Missing, Type.Missing, this.position, true);
                    // Naming the popup's bar lets the lookup above find it when this runs again in
                    // the same session, instead of adding a second popup.
                    this.myTemporaryCommandBarPopup.CommandBar.Name = "Fentetor_Addins_Popup";
                    this.myTemporaryCommandBarPopup.Caption = "Fentetor Add-ins";
                    this.myTemporaryCommandBarPopup.Visible = true;
                    ctl = (CommandBarControl)command.AddControl(this.myTemporaryCommandBarPopup.CommandBar, 1);
                    ctl.BeginGroup = true;
                }

            }
            catch (System.ArgumentException)
            {
                // Only ArgumentException is reported here. Any other exception from the command or
                // bar calls goes back to the caller.
                MessageBox.Show("Couldn't set 'TFTP Server' interface, there was an error creating menu or toolbar control.", "TFTP Server Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Saves whether the tool window is showing as the DWORD "Opened" (1 or 0), under a key for
        /// each host version. OnStartupComplete reads it back. Hosts other than "8.0" and "9.0" are
        /// not saved.
        /// </summary>
        private void OnBeginShutdown()
        {
            RegistryKey key;
            if (_applicationObject.Version.Equals("8.0"))
            {
                // OpenSubKey returns null when the key does not exist. In that case the key is
                // created, and otherwise it is opened for writing.
                if (Registry.LocalMachine.OpenSubKey("Software\\Fentetor\\VSAdd-ins\\8.0\\TFTP") == null)
                {
                    key = Registry.LocalMachine.CreateSubKey("Software\\Fentetor\\VSAdd-ins\\8.0\\TFTP", RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                else
                {
                    key = Registry.LocalMachine.OpenSubKey("Software\\Fentetor\\VSAdd-ins\\8.0\\TFTP", RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                // toolWindow must be set before this runs. It is dereferenced without a null
                // check.
                if (this.toolWindow.Visible)
                {
                    key.SetValue("Opened", 1, RegistryValueKind.DWord);
                }
                else
                {
                    key.SetValue("Opened", 0, RegistryValueKind.DWord);
                }

                key.Close();
            }


            else if (_applicationObject.Version.Equals("9.0"))   // VS2008 wlll use this key
            {
                if (Registry.LocalMachine.OpenSubKey("Software\\Fentetor\\VSAdd-ins\\9.0\\TFTP") == null)
                {
                    key = Registry.LocalMachine.CreateSubKey("Software\\Fentetor\\VSAdd-ins\\9.0\\TFTP", RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                else
                {
                    key = Registry.LocalMachine.OpenSubKey("Software\\Fentetor\\VSAdd-ins\\9.0\\TFTP", RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                if (this.toolWindow.Visible)
                {
                    key.SetValue("Opened", 1, RegistryValueKind.DWord);
                }
                else
                {
                    key.SetValue("Opened", 0, RegistryValueKind.DWord);
                }

                key.Close();
            }

        }
        
		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref Array custom)
		{
			if(stdCmdBarCtl != null )
			{
                // Removes the toolbar button added in setAddinUI when the add-in unloads. It stays
                // null if setAddinUI never got that far.
                stdCmdBarCtl.Delete(stdCmdBarCtl);
			}
		}
		
		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref Array custom)
		{
		}
		
		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom)
		{
            // Restores the window state saved on shutdown. A missing key, missing value or any
            // other host version leaves the window hidden.
            if (_applicationObject.Version.Equals("8.0"))
            {
                if (Registry.LocalMachine.OpenSubKey("Software\\Fentetor\\VSAdd-ins\\8.0\\TFTP") != null)
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Fentetor\\VSAdd-ins\\8.0\\TFTP", RegistryKeyPermissionCheck.ReadWriteSubTree);

                    // When "Opened" is absent, the default 0 is boxed as int, so the cast holds. A
                    // stored DWORD also comes back as int. Any value other than 1 counts as
                    // closed.
                    int opened = (int)key.GetValue("Opened", 0);
                    if (opened == 1)
                    {
                        // toolWindow has to exist by the time startup completes. Every branch here
                        // sets its Visible property.
                        this.toolWindow.Visible = true;
                    }
                    else
                    {
                        this.toolWindow.Visible = false;
                    }

                    key.Close();
                }
                else
                {
                    this.toolWindow.Visible = false;
                }
            }

            else if (_applicationObject.Version.Equals("9.0"))
            {
                if (Registry.LocalMachine.OpenSubKey("Software\\Fentetor\\VSAdd-ins\\9.0\\TFTP") != null)
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Fentetor\\VSAdd-ins\\9.0\\TFTP", RegistryKeyPermissionCheck.ReadWriteSubTree);

                    int opened = (int)key.GetValue("Opened", 0);
                    if (opened == 1)
                    {
                        this.toolWindow.Visible = true;
                    }
                    else
                    {
                        this.toolWindow.Visible = false;
                    }

                    key.Close();
                }
                else
                {
                    this.toolWindow.Visible = false;
                }
            }

            else            // default or other versions
            {
                this.toolWindow.Visible = false;
            }
		}


        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref Array custom)
        {
           
        }

		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			// Status is filled in only when no text is requested. The other text requests leave
			// status as the host passed it.
			if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				if(commandName == "TFTP_Server.Connect.TFTP_Server")
				{
					// Marks the command as available and clickable wherever it is placed, on both
					// the toolbar and the menu popup.
					status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
				}
				else
				{
					status = vsCommandStatus.vsCommandStatusUnsupported;
				}
			}
		}
		
		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			// Starts as false so that any command not handled below is passed on by the host.
			handled = false;
			if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
                if (commandName == "TFTP_Server.Connect.TFTP_Server")
                {
                    // Running the command only shows the window. Hiding it is left to the window's
                    // own close button.
                    this.toolWindow.Visible = true;
                    handled = true;
                    return;
                }
			}
		}
        public static class ImageUtilities
        {
            public static object ConvertToIPicture(Image image)
            {
                return ImageOLEConverter.Instance.ConvertToIPicture(image);
            }

            /// <summary>
            /// Deriving from AxHost gives access to its protected static GetIPictureFromPicture,
            /// which turns a GDI+ Image into an OLE IPicture. No ActiveX control is hosted, so the
            /// base class gets a class id that is never created.
            /// </summary>
            private class ImageOLEConverter : AxHost
            {
                /// <summary>
                /// A single shared instance is enough because the conversion keeps no state in the
                /// object.
                /// </summary>
                public static readonly ImageOLEConverter Instance = new ImageOLEConverter();
                private ImageOLEConverter() : base("8a6a3c1e-5b1f-4d2a-9c3e-2f4b6d8e0a17") { }

                public object ConvertToIPicture(Image image)
                {
                    return GetIPictureFromPicture(image);
                }
            }
        }
	}
}
