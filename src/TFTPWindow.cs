/*
 * Runs a TFTP server and a one-file TFTP client in a Windows Forms control over one UDP socket, s.
 * Starting the server runs listen on a worker thread, which hands each datagram to clientadmin on
 * the UI thread; clientadmin keeps one client object per remote endpoint in connex, and selecttask
 * routes each packet by opcode. Serving goes through readrq, then acknow and generatepackage for
 * each block. Downloading starts in BGetFile_Click, which sends a request and fills
 * general_client; aock_rec, datarq and generateack then handle the replies. Settings are reread
 * from an XML file by get_element, and the grids DS and DGClient show each transfer at its
 * tableind row.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Xml;

namespace TFTP_Server
{

	#region TFTP Settings
	/// <summary>
	/// Main window of TFTP Server
	/// </summary>
	public class TFTPWindow : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Read once, when each window builds localIpEndPoint; changing it afterwards does not move
		/// an endpoint that already exists.
		/// </summary>
		public static int port = 69;
		/// <summary>
		/// Largest 16-bit block number. readrq refuses files that need more blocks unless
		/// CBNpackages is checked, and generatepackage wraps block numbers past it, counting each
		/// wrap in limit_exceeded.
		/// </summary>
		const int max_num_packages = 65535; //2^16 - 1

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStrip toolStrip1;
		public System.Windows.Forms.ToolStripButton BOpens;
		public System.Windows.Forms.DataGridView DS;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton toolStripButton1;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel LStatus;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.TabControl TFTPTab;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TextBox ELog;
		private System.Windows.Forms.ToolStripButton BClearList;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.DataGridViewImageColumn ImgStatus;
		private System.Windows.Forms.DataGridViewTextBoxColumn ClientColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn FileNameColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn Status;
		private System.Windows.Forms.DataGridViewTextBoxColumn ServedColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn TotalColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn ProgressColumn;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripButton BCancel;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripButton BSave;
		private System.Windows.Forms.SaveFileDialog SDLog;
		public System.Windows.Forms.ToolStripButton BGetFile;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.TabPage tabPage3;
		public System.Windows.Forms.DataGridView DGClient;
		private System.Windows.Forms.DataGridViewImageColumn dataGridViewImageColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
	
		/// <summary>
		/// Folder that holds the XML settings file. Once config() has run it always ends in a
		/// backslash, and get_element joins it directly with configname.
		/// </summary>
		public string confdir;
		/// <summary>
		/// Raised while grid rows are rebuilt, re-sorted or cancelled, so datarq and
		/// generatepackage leave the status cells alone during that time.
		/// </summary>
		public bool clearpressed = false;

		/// <summary>
		/// Set by aock_rec when the remote server answers a download request with an OACK. datarq
		/// reads it on the first data block to keep the negotiated size instead of 512, then clears
		/// it.
		/// </summary>
		public bool oack_rec = false;
		/// <summary>
		/// Set when the user declines to overwrite a local file; aock_rec then drops the connection
		/// instead of acknowledging. BGetFile_Click clears it before each new request.
		/// </summary>
		public bool canceled = false;
		public string configname = "tftp_config.xml";

		/// <summary>
		/// True while the server is stopped. listen keeps receiving only while it is false, and
		/// BCancel_Click uses it to decide whether an error packet can still be sent.
		/// </summary>
		public bool sclosed = true;
		/// <summary>
		/// Block size last taken from an OACK by aock_rec, then copied to the connection and to
		/// general_client.
		/// </summary>
		public int pack_size = 512; //default block size

		private System.Threading.Thread OpenTFTP; //Thread that starts the server

		/// <summary>
		/// Created and bound by listen. It receives every datagram and also sends all replies and
		/// outgoing download requests. closeserver closes it and sets it to null, which
		/// BGetFile_Click reads as the server being stopped.
		/// </summary>
		public Socket s; //Socket of the TFTP Server
		public Socket s_client; //Socket of the TFTP Client
		public IPEndPoint localIpEndPoint = new IPEndPoint(IPAddress.Any, port); //Local end point the server will use for sent and receive
		static public IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0); //Sender IP End Point
		/// <summary>
		/// Passed by ref to ReceiveFrom, which replaces it with the source endpoint of each
		/// datagram; that value becomes the connex key. Being static, it is shared by every window
		/// instance.
		/// </summary>
		static public EndPoint tmpRemote = sender; //Remote IP to where the message will be sent
		/// <summary>
		/// Points at the most recently constructed window, and is handed to each new client object
		/// and to the settings dialog.
		/// </summary>
		private static TFTPWindow twin=null; //TFTPWindow singleton
	
		/// <summary>
		/// Besides being the settings dialog, this object supplies the values read during
		/// transfers: max_conex, rectrans, retries, tftp_path and the CBPNeg, CBNpackages, RBRec
		/// and RBTrans controls.
		/// </summary>
		public TFTPOptions Optionswindow; //Server settings
		/// <summary>
		/// Maps a remote EndPoint to its client object. IPEndPoint compares by address and port, so
		/// endpoints rebuilt from grid text in the sort, clear and cancel handlers find the same
		/// entries.
		/// </summary>
		public Hashtable connex; //Temp connections
	
		/// <summary>
		/// Describes the single pending download started by BGetFile_Click: local target path,
		/// remote file name, block size and whether the last block has arrived. Null means no
		/// download is pending, and datarq then discards incoming DATA.
		/// </summary>
		private client_server general_client=null;
		/// <summary>
		/// One-shot timer started with a download request. It fires timeout_Callback after 1000 ms
		/// unless an incoming OACK, first DATA block or ERROR, or an ACK sent by generateack,
		/// disposes it first.
		/// </summary>
		public System.Threading.Timer timeout;
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Builds the toolbar, the two grids and the log box, and wires their events. Both grids
		/// get seven columns in the same order, which the rest of the code addresses by index: 0
		/// status icon, 1 remote endpoint text, 2 file name, 3 status text, 4 bytes done, 5 total,
		/// 6 progress.
		/// </summary>
		private void InitializeComponent()
		{
		    System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
		    System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
		    System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
		    System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
		    System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
		    System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
		    this.toolStrip1 = new System.Windows.Forms.ToolStrip();
		    this.BOpens = new System.Windows.Forms.ToolStripButton();
		    this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
		    this.BGetFile = new System.Windows.Forms.ToolStripButton();
		    this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
		    this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
		    this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
		    this.BCancel = new System.Windows.Forms.ToolStripButton();
		    this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
		    this.BClearList = new System.Windows.Forms.ToolStripButton();
		    this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
		    this.BSave = new System.Windows.Forms.ToolStripButton();
		    this.DS = new System.Windows.Forms.DataGridView();
		    this.ImgStatus = new System.Windows.Forms.DataGridViewImageColumn();
		    this.ClientColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		    this.FileNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		    this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
		    this.ServedColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		    this.TotalColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		    this.ProgressColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		    this.statusStrip1 = new System.Windows.Forms.StatusStrip();
		    this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
		    this.LStatus = new System.Windows.Forms.ToolStripStatusLabel();
		    this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
		    this.TFTPTab = new System.Windows.Forms.TabControl();
		    this.tabPage1 = new System.Windows.Forms.TabPage();
		    this.tabPage3 = new System.Windows.Forms.TabPage();
		    this.DGClient = new System.Windows.Forms.DataGridView();
		    this.dataGridViewImageColumn1 = new System.Windows.Forms.DataGridViewImageColumn();
		    this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
		    this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
		    this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
		    this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
		    this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
		    this.dataGridViewTextBoxColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
		    this.tabPage2 = new System.Windows.Forms.TabPage();
		    this.ELog = new System.Windows.Forms.TextBox();
		    this.SDLog = new System.Windows.Forms.SaveFileDialog();
		    this.toolStrip1.SuspendLayout();
		    ((System.ComponentModel.ISupportInitialize)(this.DS)).BeginInit();
		    this.statusStrip1.SuspendLayout();
		    this.TFTPTab.SuspendLayout();
		    this.tabPage1.SuspendLayout();
		    this.tabPage3.SuspendLayout();
		    ((System.ComponentModel.ISupportInitialize)(this.DGClient)).BeginInit();
		    this.tabPage2.SuspendLayout();
		    this.SuspendLayout();
		    // 
		    // toolStrip1
		    // 
		    this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
		    this.toolStrip1.ImageScalingSize = new System.Drawing.Size(18, 18);
		    this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
		            this.BOpens,
		            this.toolStripSeparator1,
		            this.BGetFile,
		            this.toolStripSeparator5,
		            this.toolStripButton1,
		            this.toolStripSeparator3,
		            this.BCancel,
		            this.toolStripSeparator2,
		            this.BClearList,
		            this.toolStripSeparator4,
		            this.BSave});
		    this.toolStrip1.Location = new System.Drawing.Point(0, 0);
		    this.toolStrip1.Name = "toolStrip1";
		    this.toolStrip1.Size = new System.Drawing.Size(464, 25);
		    this.toolStrip1.TabIndex = 1;
		    this.toolStrip1.Text = "toolStrip1";
		    // 
		    // BOpens
		    // 
		    this.BOpens.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.BOpens.Image = CommandBar.Play;
		    this.BOpens.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		    this.BOpens.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.BOpens.Name = "BOpens";
		    this.BOpens.Size = new System.Drawing.Size(23, 22);
		    this.BOpens.Text = "toolStripButton1";
		    this.BOpens.ToolTipText = "Start TFTP Server";
		    this.BOpens.Click += new System.EventHandler(this.BOpens_Click);
		    // 
		    // toolStripSeparator1
		    // 
		    this.toolStripSeparator1.Name = "toolStripSeparator1";
		    this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
		    // 
		    // BGetFile
		    // 
		    this.BGetFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.BGetFile.Enabled = false;
		    this.BGetFile.Image = CommandBar.Get_File;
		    this.BGetFile.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.BGetFile.Name = "BGetFile";
		    this.BGetFile.Size = new System.Drawing.Size(23, 22);
		    this.BGetFile.Text = "toolStripButton2";
		    this.BGetFile.ToolTipText = "Get Remote File";
		    this.BGetFile.Click += new System.EventHandler(this.BGetFile_Click);
		    // 
		    // toolStripSeparator5
		    // 
		    this.toolStripSeparator5.Name = "toolStripSeparator5";
		    this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
		    // 
		    // toolStripButton1
		    // 
		    this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.toolStripButton1.Image = CommandBar.Settings;
		    this.toolStripButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		    this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.toolStripButton1.Name = "toolStripButton1";
		    this.toolStripButton1.Size = new System.Drawing.Size(23, 22);
		    this.toolStripButton1.Text = "toolStripButton1";
		    this.toolStripButton1.ToolTipText = "TFTP Server Settings";
		    this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
		    // 
		    // toolStripSeparator3
		    // 
		    this.toolStripSeparator3.Name = "toolStripSeparator3";
		    this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
		    // 
		    // BCancel
		    // 
		    this.BCancel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.BCancel.Enabled = false;
		    this.BCancel.Image = CommandBar.Delete;
		    this.BCancel.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		    this.BCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.BCancel.Name = "BCancel";
		    this.BCancel.Size = new System.Drawing.Size(23, 22);
		    this.BCancel.Text = "toolStripButton2";
		    this.BCancel.ToolTipText = "Cancel connection";
		    this.BCancel.Click += new System.EventHandler(this.BCancel_Click);
		    // 
		    // toolStripSeparator2
		    // 
		    this.toolStripSeparator2.Name = "toolStripSeparator2";
		    this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
		    // 
		    // BClearList
		    // 
		    this.BClearList.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.BClearList.Image = CommandBar.Remove;
		    this.BClearList.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		    this.BClearList.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.BClearList.Name = "BClearList";
		    this.BClearList.Size = new System.Drawing.Size(23, 22);
		    this.BClearList.Text = "toolStripButton2";
		    this.BClearList.ToolTipText = "Clear dead connections";
		    this.BClearList.Click += new System.EventHandler(this.BClearList_Click);
		    // 
		    // toolStripSeparator4
		    // 
		    this.toolStripSeparator4.Name = "toolStripSeparator4";
		    this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
		    // 
		    // BSave
		    // 
		    this.BSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.BSave.Image = CommandBar.Save;
		    this.BSave.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		    this.BSave.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.BSave.Name = "BSave";
		    this.BSave.Size = new System.Drawing.Size(23, 22);
		    this.BSave.Text = "Save log";
		    this.BSave.Click += new System.EventHandler(this.BSave_Click);
		    // 
		    // DS
		    // 
		    this.DS.AllowUserToAddRows = false;
		    this.DS.AllowUserToDeleteRows = false;
		    this.DS.AllowUserToResizeRows = false;
		    dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.DarkBlue;
		    dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.White;
		    this.DS.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
		    this.DS.BackgroundColor = System.Drawing.Color.White;
		    this.DS.BorderStyle = System.Windows.Forms.BorderStyle.None;
		    this.DS.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
		    dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
		    dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
		    dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		    dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
		    dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
		    dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
		    dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
		    this.DS.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
		    this.DS.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		    this.DS.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
		            this.ImgStatus,
		            this.ClientColumn,
		            this.FileNameColumn,
		            this.Status,
		            this.ServedColumn,
		            this.TotalColumn,
		            this.ProgressColumn});
		    this.DS.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.DS.GridColor = System.Drawing.SystemColors.ButtonFace;
		    this.DS.Location = new System.Drawing.Point(0, 0);
		    this.DS.MultiSelect = false;
		    this.DS.Name = "DS";
		    this.DS.ReadOnly = true;
		    this.DS.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
		    this.DS.RowHeadersVisible = false;
		    this.DS.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
		    dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
		    dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.DarkBlue;
		    dataGridViewCellStyle3.SelectionForeColor = System.Drawing.Color.White;
		    this.DS.RowsDefaultCellStyle = dataGridViewCellStyle3;
		    this.DS.RowTemplate.ReadOnly = true;
		    this.DS.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		    this.DS.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
		    this.DS.Size = new System.Drawing.Size(456, 149);
		    this.DS.TabIndex = 2;
		    this.DS.Sorted += new System.EventHandler(this.DS_Sorted);
		    this.DS.SelectionChanged += new System.EventHandler(this.DS_SelectionChanged);
		    // 
		    // ImgStatus
		    // 
		    this.ImgStatus.HeaderText = "";
		    this.ImgStatus.Image = CommandBar.None;
		    this.ImgStatus.Name = "ImgStatus";
		    this.ImgStatus.ReadOnly = true;
		    this.ImgStatus.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
		    this.ImgStatus.Width = 28;
		    // 
		    // ClientColumn
		    // 
		    this.ClientColumn.HeaderText = "Client";
		    this.ClientColumn.Name = "ClientColumn";
		    this.ClientColumn.ReadOnly = true;
		    this.ClientColumn.Width = 115;
		    // 
		    // FileNameColumn
		    // 
		    this.FileNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		    this.FileNameColumn.HeaderText = "File Name";
		    this.FileNameColumn.Name = "FileNameColumn";
		    this.FileNameColumn.ReadOnly = true;
		    // 
		    // Status
		    // 
		    this.Status.HeaderText = "Status";
		    this.Status.Name = "Status";
		    this.Status.ReadOnly = true;
		    this.Status.Width = 80;
		    // 
		    // ServedColumn
		    // 
		    this.ServedColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		    this.ServedColumn.HeaderText = "Served";
		    this.ServedColumn.Name = "ServedColumn";
		    this.ServedColumn.ReadOnly = true;
		    // 
		    // TotalColumn
		    // 
		    this.TotalColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		    this.TotalColumn.HeaderText = "Total";
		    this.TotalColumn.Name = "TotalColumn";
		    this.TotalColumn.ReadOnly = true;
		    // 
		    // ProgressColumn
		    // 
		    this.ProgressColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		    this.ProgressColumn.HeaderText = "Progress";
		    this.ProgressColumn.Name = "ProgressColumn";
		    this.ProgressColumn.ReadOnly = true;
		    // 
		    // statusStrip1
		    // 
		    this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
		            this.toolStripStatusLabel1,
		            this.LStatus});
		    this.statusStrip1.Location = new System.Drawing.Point(0, 200);
		    this.statusStrip1.Name = "statusStrip1";
		    this.statusStrip1.Size = new System.Drawing.Size(464, 22);
		    this.statusStrip1.SizingGrip = false;
		    this.statusStrip1.TabIndex = 3;
		    this.statusStrip1.Text = "statusStrip1";
		    // 
		    // toolStripStatusLabel1
		    // 
		    this.toolStripStatusLabel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
		    this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
		    this.toolStripStatusLabel1.Size = new System.Drawing.Size(47, 17);
		    this.toolStripStatusLabel1.Text = "Status:";
		    // 
		    // LStatus
		    // 
		    this.LStatus.Name = "LStatus";
		    this.LStatus.Size = new System.Drawing.Size(74, 17);
		    this.LStatus.Text = "Server Closed";
		    // 
		    // TFTPTab
		    // 
		    this.TFTPTab.Controls.Add(this.tabPage1);
		    this.TFTPTab.Controls.Add(this.tabPage3);
		    this.TFTPTab.Controls.Add(this.tabPage2);
		    this.TFTPTab.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.TFTPTab.Location = new System.Drawing.Point(0, 25);
		    this.TFTPTab.Name = "TFTPTab";
		    this.TFTPTab.SelectedIndex = 0;
		    this.TFTPTab.Size = new System.Drawing.Size(464, 175);
		    this.TFTPTab.TabIndex = 4;
		    this.TFTPTab.SelectedIndexChanged += new System.EventHandler(this.TFTPTab_TabIndexChanged);
		    // 
		    // tabPage1
		    // 
		    this.tabPage1.Controls.Add(this.DS);
		    this.tabPage1.Location = new System.Drawing.Point(4, 22);
		    this.tabPage1.Name = "tabPage1";
		    this.tabPage1.Size = new System.Drawing.Size(456, 149);
		    this.tabPage1.TabIndex = 0;
		    this.tabPage1.Text = "Server Connections";
		    this.tabPage1.UseVisualStyleBackColor = true;
		    // 
		    // tabPage3
		    // 
		    this.tabPage3.Controls.Add(this.DGClient);
		    this.tabPage3.Location = new System.Drawing.Point(4, 22);
		    this.tabPage3.Name = "tabPage3";
		    this.tabPage3.Size = new System.Drawing.Size(456, 149);
		    this.tabPage3.TabIndex = 2;
		    this.tabPage3.Text = "Client Connections";
		    this.tabPage3.UseVisualStyleBackColor = true;
		    // 
		    // DGClient
		    // 
		    this.DGClient.AllowUserToAddRows = false;
		    this.DGClient.AllowUserToDeleteRows = false;
		    this.DGClient.AllowUserToResizeRows = false;
		    dataGridViewCellStyle4.SelectionBackColor = System.Drawing.Color.DarkBlue;
		    dataGridViewCellStyle4.SelectionForeColor = System.Drawing.Color.White;
		    this.DGClient.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle4;
		    this.DGClient.BackgroundColor = System.Drawing.Color.White;
		    this.DGClient.BorderStyle = System.Windows.Forms.BorderStyle.None;
		    this.DGClient.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
		    dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
		    dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Control;
		    dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		    dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.WindowText;
		    dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
		    dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
		    dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
		    this.DGClient.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle5;
		    this.DGClient.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		    this.DGClient.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
		            this.dataGridViewImageColumn1,
		            this.dataGridViewTextBoxColumn1,
		            this.dataGridViewTextBoxColumn2,
		            this.dataGridViewTextBoxColumn3,
		            this.dataGridViewTextBoxColumn4,
		            this.dataGridViewTextBoxColumn5,
		            this.dataGridViewTextBoxColumn6});
		    this.DGClient.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.DGClient.GridColor = System.Drawing.SystemColors.ButtonFace;
		    this.DGClient.Location = new System.Drawing.Point(0, 0);
		    this.DGClient.MultiSelect = false;
		    this.DGClient.Name = "DGClient";
		    this.DGClient.ReadOnly = true;
		    this.DGClient.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
		    this.DGClient.RowHeadersVisible = false;
		    this.DGClient.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
		    dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
		    dataGridViewCellStyle6.SelectionBackColor = System.Drawing.Color.DarkBlue;
		    dataGridViewCellStyle6.SelectionForeColor = System.Drawing.Color.White;
		    this.DGClient.RowsDefaultCellStyle = dataGridViewCellStyle6;
		    this.DGClient.RowTemplate.ReadOnly = true;
		    this.DGClient.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		    this.DGClient.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
		    this.DGClient.Size = new System.Drawing.Size(456, 149);
		    this.DGClient.TabIndex = 3;
		    this.DGClient.Sorted += new System.EventHandler(this.DGClient_Sorted);
		    this.DGClient.SelectionChanged += new System.EventHandler(this.DGClient_SelectionChanged);
		    // 
		    // dataGridViewImageColumn1
		    // 
		    this.dataGridViewImageColumn1.HeaderText = "";
		    this.dataGridViewImageColumn1.Image = CommandBar.None;
		    this.dataGridViewImageColumn1.Name = "dataGridViewImageColumn1";
		    this.dataGridViewImageColumn1.ReadOnly = true;
		    this.dataGridViewImageColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
		    this.dataGridViewImageColumn1.Width = 28;
		    // 
		    // dataGridViewTextBoxColumn1
		    // 
		    this.dataGridViewTextBoxColumn1.HeaderText = "Server";
		    this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
		    this.dataGridViewTextBoxColumn1.ReadOnly = true;
		    this.dataGridViewTextBoxColumn1.Width = 115;
		    // 
		    // dataGridViewTextBoxColumn2
		    // 
		    this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		    this.dataGridViewTextBoxColumn2.HeaderText = "File Name";
		    this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
		    this.dataGridViewTextBoxColumn2.ReadOnly = true;
		    // 
		    // dataGridViewTextBoxColumn3
		    // 
		    this.dataGridViewTextBoxColumn3.HeaderText = "Status";
		    this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
		    this.dataGridViewTextBoxColumn3.ReadOnly = true;
		    this.dataGridViewTextBoxColumn3.Width = 80;
		    // 
		    // dataGridViewTextBoxColumn4
		    // 
		    this.dataGridViewTextBoxColumn4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		    this.dataGridViewTextBoxColumn4.HeaderText = "Received";
		    this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
		    this.dataGridViewTextBoxColumn4.ReadOnly = true;
		    // 
		    // dataGridViewTextBoxColumn5
		    // 
		    this.dataGridViewTextBoxColumn5.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		    this.dataGridViewTextBoxColumn5.HeaderText = "Total";
		    this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
		    this.dataGridViewTextBoxColumn5.ReadOnly = true;
		    // 
		    // dataGridViewTextBoxColumn6
		    // 
		    this.dataGridViewTextBoxColumn6.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		    this.dataGridViewTextBoxColumn6.HeaderText = "Progress";
		    this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
		    this.dataGridViewTextBoxColumn6.ReadOnly = true;
		    // 
		    // tabPage2
		    // 
		    this.tabPage2.Controls.Add(this.ELog);
		    this.tabPage2.Location = new System.Drawing.Point(4, 22);
		    this.tabPage2.Name = "tabPage2";
		    this.tabPage2.Size = new System.Drawing.Size(456, 149);
		    this.tabPage2.TabIndex = 1;
		    this.tabPage2.Text = "Log";
		    this.tabPage2.UseVisualStyleBackColor = true;
		    // 
		    // ELog
		    // 
		    this.ELog.BackColor = System.Drawing.Color.White;
		    this.ELog.BorderStyle = System.Windows.Forms.BorderStyle.None;
		    this.ELog.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.ELog.Location = new System.Drawing.Point(0, 0);
		    this.ELog.Multiline = true;
		    this.ELog.Name = "ELog";
		    this.ELog.ReadOnly = true;
		    this.ELog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		    this.ELog.Size = new System.Drawing.Size(456, 149);
		    this.ELog.TabIndex = 0;
		    // 
		    // SDLog
		    // 
		    this.SDLog.DefaultExt = "txt";
		    this.SDLog.FileName = "TFTP_Log";
		    this.SDLog.Filter = "*.txt files|";
		    this.SDLog.InitialDirectory = "C:\\";
		    this.SDLog.FileOk += new System.ComponentModel.CancelEventHandler(this.SDLog_FileOk);
		    // 
		    // TFTPWindow
		    // 
		    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.Controls.Add(this.TFTPTab);
		    this.Controls.Add(this.statusStrip1);
		    this.Controls.Add(this.toolStrip1);
		    this.Name = "TFTPWindow";
		    this.Size = new System.Drawing.Size(464, 222);
		    this.toolStrip1.ResumeLayout(false);
		    this.toolStrip1.PerformLayout();
		    ((System.ComponentModel.ISupportInitialize)(this.DS)).EndInit();
		    this.statusStrip1.ResumeLayout(false);
		    this.statusStrip1.PerformLayout();
		    this.TFTPTab.ResumeLayout(false);
		    this.tabPage1.ResumeLayout(false);
		    this.tabPage3.ResumeLayout(false);
		    ((System.ComponentModel.ISupportInitialize)(this.DGClient)).EndInit();
		    this.tabPage2.ResumeLayout(false);
		    this.tabPage2.PerformLayout();
		    this.ResumeLayout(false);
		    this.PerformLayout();

		}
		#endregion

		#region Config
		/// <summary>
		/// Config window constructor. Init 
		/// </summary>
		public TFTPWindow()
		{
			// twin is set first so that objects created below receive this instance. config() must
			// run before anything calls get_element, because it fills confdir and writes a default
			// settings file if none exists.
			twin = this;
			InitializeComponent();
			connex = new Hashtable(10); //Start with a table with initial capacity of 10
			this.config(); //Checks for TFTP config file in JSK directory
			this.Optionswindow = new TFTPOptions(this);
			this.Optionswindow.configoptions(); //Config TFTP Server
			// Overrides whatever config() chose from Rectrans, because downloading needs the
			// server socket, which is not open yet.
			this.BGetFile.Enabled=false; //You can't get a file until the server is started
		}

		/// <summary>
		/// Checks the configuration of the JSK in which is going to be upgraded, if there is not options file create it
		/// </summary>
		public void config()
		{


			// The install folder comes from the JSKDir value of a local-machine registry key. A
			// missing key or an empty value falls back to a fixed default path.
			RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Fentetor\\JumpStart Kit\\WinCE6\\Fentetor JumpStart Kit for Windows Embedded CE 6.0");
			if (rk != null)
			{
				RegistryKey rkey = Registry.LocalMachine.OpenSubKey("Software\\Fentetor\\JumpStart Kit\\WinCE6\\Fentetor JumpStart Kit for Windows Embedded CE 6.0",RegistryKeyPermissionCheck.ReadSubTree); //clave agregada para xpe
				confdir = rkey.GetValue("JSKDir", "").ToString();
				rkey.Close();
			}
			else
			{
				confdir = "C:\\Program Files\\Fentetor\\Windows Embedded CE 6.0"; //If it isn't installed in the correct program path, this path will be taken as a default
			}
			if (confdir == "") 
			{
				confdir = "C:\\Program Files\\Fentetor\\Windows Embedded CE 6.0"; //If it isn't installed in the correct program path, this path will be taken as a default
			}
			// Drops the last path segment and appends the settings folder name, so a base of
			// C:\A\B becomes C:\A\ followed by that folder. A value ending in a backslash only
			// loses that backslash, and a value with no backslash at all makes Substring throw.
			confdir = confdir.Substring(0, confdir.LastIndexOf("\\"));
			confdir = confdir + "\\Fentetor TFTP Server\\";
			// When the file is missing, defaults are written and the button states set by the
			// designer are kept. get_element reads only the first child of TFTP_Config, so every
			// setting must stay inside the General element.
			if (!File.Exists(confdir + configname))
			{
				if (!Directory.Exists(confdir))
				{
					Directory.CreateDirectory(confdir);
				}
				XmlTextWriter writer = new XmlTextWriter(confdir+configname, null);
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				writer.WriteStartElement("TFTP_Config");
				writer.WriteStartElement("General");
				writer.WriteStartElement("LogDir");
				writer.WriteString("C:\\");
				writer.WriteEndElement();
				writer.WriteStartElement("TFTPDir");
				writer.WriteString("C:\\");
				writer.WriteEndElement();
				writer.WriteStartElement("pnegotiation");
				writer.WriteString("No");
				writer.WriteEndElement();
				writer.WriteStartElement("maxconex");
				writer.WriteString("5");
				writer.WriteEndElement();
				writer.WriteStartElement("WaitT");
				writer.WriteString("10");
				writer.WriteEndElement();
				writer.WriteStartElement("Rectrans");
				writer.WriteString("2");
				writer.WriteEndElement();
				writer.WriteStartElement("ServerIP");
				writer.WriteString("0.0.0.0");
				writer.WriteEndElement();
				writer.WriteStartElement("ServerPort");
				writer.WriteString("69");
				writer.WriteEndElement();
				writer.WriteStartElement("LocalFileFolder");
				writer.WriteString("C:\\");
				writer.WriteEndElement();
				writer.WriteStartElement("RemoteFile");
				writer.WriteString("");
				writer.WriteEndElement();
				writer.WriteStartElement("PackageSize");
				writer.WriteString("512");
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Close();
			}
			else
			{
				// Rectrans sets which directions are allowed, matching selecttask: 1 leaves both
				// buttons off, 2 allows starting the server but not downloading, and any other
				// value enables both. Each get_element call reloads the file.
				if(Convert.ToInt32(get_element("Rectrans"))==1)
				{
					this.BOpens.Enabled=false;
					this.BGetFile.Enabled=false;
				}
				else
				{
					if(Convert.ToInt32(get_element("Rectrans"))==2)
					{
						this.BOpens.Enabled=true;
						this.BGetFile.Enabled=false;
					}
					else
					{
						this.BOpens.Enabled=true;
						this.BGetFile.Enabled=true;
					}
				}
			}
		}

		/// <summary>
		/// Returns the element value from the file configuration
		/// </summary>
		/// <param name="name">Element name</param>
		/// <returns>Elemnt value</returns>
		public string get_element(string name)
		{
			// Loads the whole settings file from disk on every call, so earlier writes to the file
			// are always seen. It takes the first child of TFTP_Config, casts it to XmlElement and
			// returns the text of the first descendant with the given tag. A missing tag leaves a
			// null node and throws, and a first child that is not an element fails the cast.
			string element="";

			XmlDocument xmlcampos = new XmlDocument();
			xmlcampos.Load(confdir + this.configname);

			XmlNodeList xmlnodelist= xmlcampos["TFTP_Config"].ChildNodes;
		
			XmlElement xmlelem= (XmlElement)xmlnodelist[0];


			element=xmlelem.GetElementsByTagName(name)[0].InnerText;

			return element;
		}
		#endregion Config

		#region Server
		/// <summary>
		/// Opens the TFTP Server
		/// </summary>
		private void BOpens_Click(object sender, System.EventArgs e)
		{
			this.Open_close_server();
		}

		/// <summary>
		/// Opens/closes the TFTP Server
		/// </summary>
		public void Open_close_server()
		{
			//Check if the server socket is closed and open it
			if (this.sclosed)
			{
				// Binding a throwaway socket and closing it again tests whether the port is free.
				// A failure reaches the catch, shows the message and leaves the server stopped.
				try
				{
					if (s == null)
					{
						// Create server UDP Socket
						s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
					}

					s.Bind(localIpEndPoint);//Enlaza el SOCKET local al puerto de escucha
					s.Close();
					// sclosed must be false before openserver starts the thread, because listen
					// loops only while it is false. The socket field is still non-null after
					// Close, so closeserver runs here: it aborts any old listener and sets s to
					// null before listen creates a fresh socket.
					sclosed = false;
					if (s!= null)
					{
						this.closeserver();
					}
					this.openserver();
					this.sclosed = false; //Marks the server as opened
					this.BOpens.Checked = true;

					this.BOpens.Image = CommandBar.Stop;

					this.BOpens.ToolTipText = "Stop TFTP Server";
					// Downloading stays off only when the transmit-only option is selected.
					if (Optionswindow.RBRec.Checked) 
					{
						BGetFile.Enabled = true;
					}
					else if (Optionswindow.RBTrans.Checked)
					{
						BGetFile.Enabled = false;
					}
					else
					{
						BGetFile.Enabled = true;
					}
				}
				catch
				{
					MessageBox.Show("Another process is using port 69. Couldn't start the TFTP Server.", "Fentetor TFTP Server", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
			}
			//Check if the server socket is opened and close it
			else
			{
				if (!this.sclosed)
				{
					this.closeserver();
					this.sclosed = true; //Marks the server as closed
					this.BOpens.Checked = false;

					this.BOpens.Image = CommandBar.Play;
					this.BOpens.ToolTipText = "Start TFTP Server";
					this.BGetFile.Enabled = false; //You need to have the server opened to get a remote file
				}
			}
		}

		/// <summary>
		/// Opens the server in a new thread becase it stays listening for conexions
		/// </summary>
		public void openserver()
		{
			// The listener runs on its own thread because ReceiveFrom blocks until a datagram
			// arrives.
			ThreadStart threadstart = new ThreadStart(this.listen);
			this.OpenTFTP = new Thread(threadstart);
			this.LStatus.Text = "Server Running";
			this.OpenTFTP.Start();

		}

		/// <summary>
		/// Closes the server and the thread
		/// </summary>
		public void closeserver()
		{
			// Closing the socket also makes a pending ReceiveFrom in listen fail. The caller sets
			// sclosed afterwards.
			this.LStatus.Text = "Server Stopped";
			if (this.OpenTFTP!=null)
			{
				if (this.OpenTFTP.IsAlive)
				{
					this.OpenTFTP.Abort();
				}
			}
			if (this.s!=null)
			{
				this.s.Close();
			}
			this.s=null;
		}
		#endregion Server

		#region Opciones
		/// <summary>
		/// Opens the Settings window to configure the TFTP Server
		/// </summary>
		private void toolStripButton1_Click(object sender, System.EventArgs e)
		{
			// A new dialog replaces Optionswindow each time, so transfers read their settings from
			// the dialog opened most recently.
			this.Optionswindow = new TFTPOptions(twin);
			this.Optionswindow.ShowDialog();
		}
		#endregion Opciones

		#region Recepcion
		/// <summary>
		/// Listen for new connections and dispatch them to the client connections handler
		/// </summary>
		private void listen()
		{

			int receivedbytes = 0; //recv byte data count
			// The socket is created on the listener thread itself. If binding fails, sclosed is
			// set, so the loop below is skipped and the socket is closed at once.
			this.s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp); //socket
			try
			{
				this.s.Bind(localIpEndPoint); //bind and send port configuration
			}
			catch
			{
				MessageBox.Show("Another process is using port 69. Couldn't start the TFTP Server.", "Fentetor TFTP Server", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.sclosed = true;
			}
			// One receive buffer is reused for every datagram, and clientadmin stores this same
			// array in each client, so all connections share it. This works only because Invoke in
			// clientadmin waits until a packet is fully handled before the next ReceiveFrom
			// overwrites it.
			byte[] buff_rec = new byte[16400]; //10 block size and 1 command/error bp and 1 number bp
			while (!this.sclosed)
			{
				try
				{
					// Any receive failure, such as the socket being closed, is skipped, and the
					// loop checks sclosed again.
					receivedbytes = s.ReceiveFrom(buff_rec, ref tmpRemote);
				}
				catch
				{
					continue;
				}
				if  (tmpRemote!=this.s.LocalEndPoint)
				{
					// The byte count is passed along because the buffer may still hold bytes of an
					// earlier, longer datagram past that point.
					clientadmin(tmpRemote, buff_rec, receivedbytes);
				}
			}
			if (this.s!=null)
			{
				this.s.Close();
			}
		}

		/// <summary>
		/// Used to re-enter clientadmin on the UI thread.
		/// </summary>
		delegate void ClientAdminCallback(EndPoint tmpr, byte[] buff, int rec);
		/// <summary>
		/// Client connections handler
		/// </summary>
		public void clientadmin(EndPoint tmpr, byte[] buff, int rec)
		{
			//The packets are handled on the window's thread, as they write on its lists
			if (this.InvokeRequired)
			{
				// Invoke is synchronous, so the listener thread waits here while a packet is
				// handled, including while any message box it opens is shown.
				ClientAdminCallback d = new ClientAdminCallback(clientadmin);
				this.Invoke(d, new object[] { tmpr, buff, rec });
				return;
			}
			//Checks if the connection is temporary (first time) or active
			if (!this.connex.ContainsKey(tmpr))
			{
				//Checks if there is room for more connections
				if (this.connex.Count < this.Optionswindow.max_conex)
				{
					//Checks if the connection is a Read, OACK or Error request
					if (buff[1] == 1 || buff[1] == 6 || buff[1] == 5) //Checks if it's a RRQ, an OACK or an ERROR
					{
						// Only an RRQ, an OACK, an ERROR, or DATA numbered block 1 can open a
						// connection; OACK and DATA block 1 are a remote server's first answers to
						// a download request and come from a new endpoint. Any other packet from
						// an unknown endpoint, including a WRQ, is dropped without reply, as is
						// any new packet once max_conex connections exist.
						client cliente = new client(tmpr, twin);
						cliente.buffer = buff;
						this.connex.Add(tmpr, cliente);
						this.selecttask(cliente, rec);
					}
						//Checks if the package is a complement of another, example an ACK or a DATA package part 2.
					else if (buff[1] == 3 && buff[2] == 0 && buff[3] == 1) //DATARQ in register #1, mean new connection but it's write request
					{
						// DATA numbered 1 from an unknown endpoint opens an entry the same way;
						// datarq then decides whether a download is pending.
						client cliente = new client(tmpr, twin);
						cliente.buffer = buff;
						this.connex.Add(tmpr, cliente);
						this.selecttask(cliente, rec);
					}
				}
			}
			else
			{
				((client)this.connex[tmpr]).buffer = buff;
				// For a known endpoint, the shared buffer is attached again and the packet is
				// dispatched to the existing client.
				this.selecttask((client)this.connex[tmpr], rec);
			}

		}

		/// <summary>
		/// Checks if the request package is a read, write, error or they all accepted, and dispatchs them properly
		/// </summary>
		private void  selecttask(client tmp_client, int rcvd)
		{
			// buffer[1] is the low byte of the opcode. rectrans gates the directions: RRQ and ACK
			// (serving files) need 2 or 3, WRQ and DATA (receiving) need 1 or 3, and ERROR and
			// OACK are always handled. A refused packet gets no reply, and its entry stays in
			// connex.
			switch (tmp_client.buffer[1])
			{
				case 1: //RRQ
					if (this.Optionswindow.rectrans > 1)
					{
						this.readrq(tmp_client, rcvd);
						break;
					}
					else
					{
						break;
					}
				case 2: //WRQ
					if (this.Optionswindow.rectrans == 1 || this.Optionswindow.rectrans == 3)
					{
						this.writerq(tmp_client);
						break;
					}
					else
					{
						break;
					}
				case 3: //DATARQ
					if (this.Optionswindow.rectrans == 1 ||  this.Optionswindow.rectrans == 3)
					{
						this.datarq(tmp_client, rcvd);
						break;
					}
					else
					{
						break;
					}
				case 4: //ACK
					if (this.Optionswindow.rectrans > 1)
					{
						this.acknow(tmp_client);
						break;
					}
					else
					{
						break;
					}
				case 5: //ERROR
					this.error(tmp_client);
					break;
				case 6://OACK
					this.aock_rec(tmp_client);
					break;
			}
		}
		#endregion Recepcion

		#region Paquetes
		/// <summary>
		/// Checks the request package of the client connection if it's a read request and sends the first package if the request is valid
		/// </summary>
		private void readrq(client tmp_client, int recv)
		{
			// oack_sent is true when block 1 is sent right away in this method, and false when an
			// OACK goes out first.
			bool oack_sent=false;
			int i=2;

			string file_name="";
			string mode="";

			string opt2_field="";
			string val_field="";
			string opt_field="";

			string value="";
			// Stays 0 unless a blksize option is parsed; 0 later means no OACK is sent.
			int pack_size=0;



			// Zeroes the shared buffer past the received length so that every field scan below
			// stops at the end of this datagram.
			for(int k=recv;k<tmp_client.buffer.Length;k++)
			{
				tmp_client.buffer[k]=0x00;
			}

			this.AddtextLog("Connection established with "+tmp_client.tmpRemote.ToString());
			//File name
			while (tmp_client.buffer[i]!=0x00)
			{
				file_name=file_name.Insert(file_name.Length,Encoding.ASCII.GetString(tmp_client.buffer, i, 1));
				i++;
			}
			i++;

			//Transfer mode
			while (tmp_client.buffer[i]!=0x00)
			{
				mode=mode.Insert(mode.Length,Encoding.ASCII.GetString(tmp_client.buffer, i, 1));
				i++;
			}
			i++;

			//First option name
			while (tmp_client.buffer[i]!=0x00)
			{
				opt_field=opt_field.Insert(opt_field.Length,Encoding.ASCII.GetString(tmp_client.buffer,i,1));
				i++;
			}
			i++;

			// An RRQ is the opcode, file name, NUL, mode, NUL, then optional name/value pairs. If
			// the first option is not blksize, its value is skipped and the second option name is
			// read, so blksize is found only in the first or second position.
			if (!opt_field.Equals("blksize"))
			{
				//First option value
				while (tmp_client.buffer[i]!=0x00)
				{
					val_field=val_field.Insert(val_field.Length,Encoding.ASCII.GetString(tmp_client.buffer,i,1));
					i++;
				}
				i++;

				//Second option name
				while (tmp_client.buffer[i]!=0x00)
				{
					opt2_field=opt2_field.Insert(opt2_field.Length,Encoding.ASCII.GetString(tmp_client.buffer,i,1));
					i++;
				}
				i++;
			}

			//Gets the block size from the request package, if the package has one.
			if (opt2_field.Equals("blksize") || opt_field.Equals("blksize"))
			{
				// Builds the value digit by digit and parses it again after each one, keeping the
				// last value that parses, capped at 65464. For "1468", pack_size goes 1, 14, 146,
				// 1468.
				while (tmp_client.buffer[i]!=0x00)
				{
					value=value.Insert(value.Length,Encoding.ASCII.GetString(tmp_client.buffer,i,1));
					try
					{
						pack_size=(int)Math.Min(Convert.ToUInt32(value), 65464); //65464 is the largest block size TFTP allows
						tmp_client.pack_size=pack_size;
					}
					catch
					{
					}
					i++;
				}
			}

			tmp_client.rdfilename=file_name;
			// The access check runs before the existence check, so a name that resolves outside
			// TFTPDir gets error 2 rather than error 1.
			if (!path_in_folder(this.get_element("TFTPDir"), tmp_client.rdfilename))
			{
				this.generateerror(2, tmp_client); //Access violation error
				return;
			}
			if (File.Exists(this.get_element("TFTPDir")+tmp_client.rdfilename))
			{
				string path=this.get_element("TFTPDir")+tmp_client.rdfilename;
				FileInfo fi= new FileInfo(path);

				if (fi.IsReadOnly)
				{
					this.generateerror(12,tmp_client); //Access violation only read file error
					return;

				}


				// Keeps trying to open the file while another process has it locked (IOException).
				// The loop ends only when tmp_client.read turns true, which the client's
				// StopRead_timer and read-timer callback control. error_read afterwards decides
				// between sending and error 11.
				tmp_client.readtimer= new System.Threading.Timer(new System.Threading.TimerCallback(tmp_client.StartRead_timer), null, 100,300);//if the timer finish, means that there was a timeout while sending the package
				while(!tmp_client.read)
				{
					try
					{
						tmp_client.rd = new FileStream(path,FileMode.Open); //Abre el archivo
						tmp_client.StopRead_timer();
					}
					catch (IOException)
					{
					}
				}
				// read is reset so that the next open in generatepackage starts a fresh retry
				// loop.
				tmp_client.read=false;

				if (!tmp_client.error_read)
				{
					// Only the size is needed here; generatepackage reopens the file for each
					// block.
					tmp_client.size=tmp_client.rd.Length;
					tmp_client.rd.Close();

					// An OACK is sent only when the client asked for blksize and negotiation is
					// enabled; the client's ACK of block 0 then reaches acknow, which sends block
					// 1. Otherwise the block size is forced to 512, even if the client asked for
					// another, and block 1 goes out below.
					if (pack_size!=0 && this.Optionswindow.CBPNeg.Checked) //If block size has been sent
					{
						this.send_oack(tmp_client.pack_size, tmp_client);
						oack_sent=false;
					}
					else
					{
						tmp_client.pack_size=512; //set default block size
						oack_sent=true;
					}
					// Counts blocks including a final short block: 1000 bytes at 512 gives 2, and
					// 1024 bytes gives 3, the last carrying no data so the client sees the end of
					// the transfer. acknow compares acknowledged blocks against this count.
					tmp_client.packages=tmp_client.size/tmp_client.pack_size+1;


					if(tmp_client.size!=0)
					{
						// With 512-byte blocks, the count exceeds 65535 once the file reaches
						// 65535 × 512 = 33,553,920 bytes. Checking CBNpackages lets such files
						// through, using the block-number wrapping in generatepackage.
						if (tmp_client.packages > max_num_packages)
						{
							if (!this.Optionswindow.CBNpackages.Checked)
							{
								this.AddtextLog("There was an error sending file \""+tmp_client.rdfilename+"\" to "+tmp_client.tmpRemote.ToString()+", the number of packages to send ("+tmp_client.packages.ToString()+") exceeds the limit ("+max_num_packages+")");
								this.clear_buffer(tmp_client);
								this.generateerror(8, tmp_client); //Size exceeded error
								return;
							}
						}
						if (oack_sent)
						{
							this.generatepackage(1, tmp_client);
						}
						this.AddtextLog("Sending file \""+tmp_client.rdfilename+"\" to "+tmp_client.tmpRemote.ToString()+" with a block size of "+tmp_client.pack_size+" bytes");

					}
					else
					{
						// Zero-byte files are refused with error 9 instead of being sent.
						this.AddtextLog("There was an error sending file \""+tmp_client.rdfilename+"\" to "+tmp_client.tmpRemote.ToString()+", file size is 0 bytes");
						this.clear_buffer(tmp_client);
						this.generateerror(9, tmp_client); // empty file error
					}
				}
				else
				{
					tmp_client.error_read=false;
					this.generateerror(11, tmp_client);
				}
			}
			else
			{
				this.generateerror(1, tmp_client); //File not found error
			}
		}

		/// <summary>
		/// Sends the OACK Package to begin to negotiate the block size if requested
		/// </summary>
		private void send_oack(int p_size, client tmp_client)
		{
			// Builds 00 06, "blksize", NUL, the size in decimal, NUL. j ends as the length sent,
			// for example 15 bytes for 1468. 512 bytes is ample, since the value has at most five
			// digits.
			byte[] package= new byte[512];
			package[0]=0;
			package[1]=0x06; //Opcode OACK
			int j=2;
			string option="blksize";
			byte []option_ascii = System.Text.Encoding.ASCII.GetBytes(option); 
			for (int i=0; i<option_ascii.Length;i++)
			{
				package[j]=option_ascii[i];
				j++;
			}

			package[j]=0x00;
			j++;

			byte[] size = System.Text.Encoding.ASCII.GetBytes(p_size.ToString()); 
			for (int i=0; i<size.Length;i++)
			{
				package[j]=size[i];
				j++;
			}
			package[j]=0x00;
			j++;




			// When the OACK is the first packet of a transfer, the grid row and the connection's
			// timeout timer are created here, because no DATA is sent until the client
			// acknowledges.
			if (tmp_client.first_server==0) //If it's the first time of the transfer, there is no datagridview row
			{
				tmp_client.first_server=1;


				string[] rowdata = { "", tmp_client.tmpRemote.ToString(),
					tmp_client.rdfilename,
					"Sending ...",
					tmp_client.served,
					tmp_client.size.ToString()+" bytes",
					tmp_client.percent };
				this.AddDG(rowdata);
				tmp_client.tableind=DS.RowCount-1;
	
				tmp_client.timer= new System.Threading.Timer(new System.Threading.TimerCallback(tmp_client.timeout_Callback), null, 100,300);//if the timer finish, means that there was a timeout while sending the package
				tmp_client.StartTimer();
			}
			//Sends the OACK package
			s.SendTo(package, j, System.Net.Sockets.SocketFlags.None, tmp_client.tmpRemote);

		}

		/// <summary>
		/// Check the aproved response of the client for block size negotiation 
		/// </summary>
		private void aock_rec(client tmp_client)
		{
			// An OACK answers this program's own download request. If the user has since
			// cancelled, the entry is dropped without any reply.
			if (this.canceled)
			{
				tmp_client.alive=false;
				if (tmp_client.timer != null)
				{
					tmp_client.timer.Dispose();
				}
				this.connex.Remove(tmp_client.tmpRemote);
				return;
			}

			// The OACK shows that a server is answering, so the no-response timer is stopped.
			// oack_rec tells datarq that the size below was negotiated, and isclient routes later
			// errors to the client grid.
			if (this.timeout != null)
				this.timeout.Dispose();
			this.oack_rec=true;
			tmp_client.isclient=true;
			string opt_field="";
			string val_field="";
			string opt2_field="";
			string val2_field="";

			int i=2;
			this.AddtextLog("Connection established with "+tmp_client.tmpRemote.ToString());
			// Up to two option/value pairs are read, each scan bounded by the buffer length.
			while (i<tmp_client.buffer.Length && tmp_client.buffer[i] !=0x00)
			{
				opt_field=opt_field.Insert(opt_field.Length, Encoding.ASCII.GetString(tmp_client.buffer, i, 1));
				i++;

			}
			i++;
			while (i<tmp_client.buffer.Length && tmp_client.buffer[i]!=0x00)
			{
				val_field=val_field.Insert(val_field.Length, Encoding.ASCII.GetString(tmp_client.buffer, i, 1));
				i++;
			}
			i++;
			while (i<tmp_client.buffer.Length && tmp_client.buffer[i]!=0x00)
			{
				opt2_field=opt2_field.Insert(opt2_field.Length, Encoding.ASCII.GetString(tmp_client.buffer, i, 1));
				i++;
			}
			i++;
			while (i<tmp_client.buffer.Length && tmp_client.buffer[i]!=0x00)
			{
				val2_field=val2_field.Insert(val2_field.Length, Encoding.ASCII.GetString(tmp_client.buffer, i, 1));
				i++;

			}
			i++;
			// Uses whichever pair names blksize; any other answer falls back to 512.
			if (opt_field.Equals("blksize") && int.TryParse(val_field, out int blksize))
			{
				this.pack_size=blksize;
			}
			else if (opt2_field.Equals("blksize") && int.TryParse(val2_field, out blksize))
			{
				this.pack_size=blksize;
			}
			else
			{
				this.pack_size=512;
			}
			tmp_client.pack_size=this.pack_size;
			if (this.general_client!=null)
				this.general_client.pack_size=this.pack_size;
			// Acknowledging block 0 accepts the options, and the server then sends DATA block 1 to
			// datarq.
			this.generateack(0, tmp_client, 0);
		}

		/// <summary>
		/// Checks the request packgage of the client connection if it's a write request and sends the confirmation based on the request package
		/// </summary>
		public void writerq(client tmp_client)
		{
			// Only the file name is parsed; the transfer mode is ignored.
			int i=2;
			string file_name="";
			while (tmp_client.buffer[i]!=0x00)
			{
				file_name=file_name.Insert(file_name.Length,Encoding.ASCII.GetString(tmp_client.buffer, i, 1));
				i++;
			}
			tmp_client.wrfilename=file_name;


			

			// Refuses with error 6 when the name already exists in TFTPDir; otherwise ACK 0 asks
			// for the first DATA block.
			if(File.Exists(this.get_element("TFTPDir")+tmp_client.wrfilename))
			{
				this.generateerror(6, tmp_client); //Send file already exist error
			}
			else
			{
				this.generateack(0, tmp_client, 0); //Send ACK package
			}
		}

		/// <summary>
		/// Processes a DATARQ package checking if it's the first package or not, and  saving the received data in a file and sending the ACK confirmation of the package
		/// </summary>
		public void datarq(client tmp_client, int recv)
		{

			// DATA is handled only while a download started by BGetFile_Click is pending.
			// Otherwise the else branch stops the entry's timers and forgets it.
			if(this.general_client!=null) //If it's the first time of a write or a read request
			{
				string op_file=this.general_client.wrfilename;

				// A pack_ind of 0 marks the first data block of this connection.
				if(tmp_client.pack_ind==0)
				{

					if (this.timeout != null)
						this.timeout.Dispose();

					// Without a preceding OACK the server did not negotiate, so 512 applies
					// whatever size was requested.
					if (!this.oack_rec)
					{
						tmp_client.isclient=true;
						tmp_client.pack_size=512;
						this.general_client.pack_size=512;
						this.AddtextLog("Connection established with "+tmp_client.tmpRemote.ToString());
					}
					oack_rec=false;

					// The payload length is the datagram length minus the 4-byte header.
					string served = (recv-4).ToString()+" bytes";

					string percent="???";
					tmp_client.served=served;
					tmp_client.percent=percent;
					// The first block creates the client-grid row, records its index and starts
					// the connection's timer.
					if (tmp_client.first_client==0) //If it's the first time of the transfer, there is no datagridview row
					{
						tmp_client.isclient=true;
						tmp_client.first_client=1;

						string[] rowdata = { "", tmp_client.tmpRemote.ToString(),
							this.general_client.file_name,
							"Receiving ...",
							served,
							"???",
							percent };
						this.AddDG_Client(rowdata);
						tmp_client.tableind=DGClient.RowCount-1;

					
						tmp_client.timer= new System.Threading.Timer(new System.Threading.TimerCallback(tmp_client.timeout_Callback), null, 100,300);//if the timer finish, means that there was a timeout while sending the package
						tmp_client.StartTimer_client();
					}

					this.AddtextLog("Receiving file \""+this.general_client.file_name+"\" from "+tmp_client.tmpRemote.ToString()+" with a block size of "+tmp_client.pack_size+" bytes");


					// The overwrite question is modal on the UI thread, and because clientadmin
					// waits on Invoke, no packet is handled until it is answered. The toolbar is
					// disabled meanwhile.
					if(File.Exists(general_client.wrfilename))
					{
						this.disable_tbar();
						// Yes deletes the old file and writes this block. No marks the row
						// cancelled, sends error 6 and sets canceled so that a later OACK is
						// ignored.
						if (MessageBox.Show("File '"+this.general_client.file_name+"' already exists, do you want to overwrite it?", "File exists", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
						{
							this.enable_tbar();
							this.disable_get_button();
							try
							{
								System.IO.File.Delete(this.general_client.wrfilename);
							}
							catch
							{
							}
							this.AddtextLog("Overwriting file \""+this.general_client.file_name+"\" ("+tmp_client.tmpRemote.ToString()+")");
							// Each block is appended by opening, writing and closing the file, so
							// nothing stays open between packets.
							tmp_client.wr = new FileStream(op_file, FileMode.Append); //Open specified file
							tmp_client.wr.Write(tmp_client.buffer, 4, recv-4);
							tmp_client.wr.Close();
							// A payload shorter than the block size marks the last block, and
							// generateack then completes the download. For example, at 512 a
							// 300-byte payload ends it.
							if ((recv-4)<this.general_client.pack_size)
							{
								this.general_client.last_package=true;
							}
							// The block number is big-endian: bytes 01 02 give 258.
							int block_numb = ((tmp_client.buffer[2]<<8)|tmp_client.buffer[3]);
							this.generateack(block_numb, tmp_client, recv);
							return;
						}
						else
						{
							this.enable_tbar();
							DGClient[0, tmp_client.tableind].Value = CommandBar.Error;
							DGClient[3, tmp_client.tableind].Value = "Canceled";

							this.AddtextLog("Transfer canceled by user ("+tmp_client.tmpRemote.ToString()+")");
							this.generateerror(6, tmp_client); //Send file already exist error

							this.canceled=true;
							return;
						}
					}

					tmp_client.wr = new FileStream(op_file, FileMode.Append); //Open specified file
					tmp_client.wr.Write(tmp_client.buffer, 4, recv-4);
					tmp_client.wr.Close();
					if ((recv-4)<this.general_client.pack_size)
					{
						this.general_client.last_package=true;
					}
					int block_number = ((tmp_client.buffer[2]<<8)|tmp_client.buffer[3]);
					this.generateack(block_number, tmp_client, recv);
					return;
				}
				else
				{
					// Only the next block in sequence is written and acknowledged; a repeated or
					// out-of-order block is neither stored nor answered.
					int block_id = ((tmp_client.buffer[2]<<8)|tmp_client.buffer[3]);
					//Checks if the package it's the next in the secuence, if is a repeated package it isn't stored
					if(tmp_client.pack_ind+1==block_id)
					{
						tmp_client.wr = new FileStream(op_file, FileMode.Append); //Open specified file
						tmp_client.wr.Write(tmp_client.buffer, 4, (recv-4));
						tmp_client.wr.Close();
						if (this.general_client!=null)
						{
							if ((recv-4)<this.general_client.pack_size)
							{
								this.general_client.last_package=true;
							}
						}
						// A row marked Waiting goes back to Receiving, and the retry count is
						// refilled once a new block arrives.
						if(!this.clearpressed && Convert.ToString(this.DGClient[3, tmp_client.tableind].Value).Contains("Waiting"))
						{
							this.DGClient[0, tmp_client.tableind].Value = CommandBar.Transfer;
							this.DGClient[3, tmp_client.tableind].Value = "Receiving ...";
							tmp_client.retrys = this.Optionswindow.retries;
						}

						// generateack then stores block_id itself in pack_ind.
						tmp_client.pack_ind=block_id-1;
						this.generateack(block_id, tmp_client, recv);
						return;
					}
				}
			}
			else
			{
				tmp_client.alive=false;
				if (tmp_client.timer != null)
				{
					tmp_client.timer.Dispose();
				}
				if (tmp_client.timeout != null)
				{
					tmp_client.timeout.Dispose();
				}
				this.connex.Remove(tmp_client.tmpRemote);
			}
		}

		/// <summary>
		/// Processes an ACK request
		/// </summary>
		public void acknow(client tmp_client)
		{
			// The absolute block count adds 65535 for each wrap recorded in limit_exceeded. While
			// it is below packages, the next block is sent: with packages 3, ACKs 1 and 2 trigger
			// blocks 2 and 3, and ACK 3 completes the transfer.
			int numpack=((tmp_client.buffer[2]<<8)|tmp_client.buffer[3]);
			long block_counter=numpack+tmp_client.limit_exceeded*max_num_packages;
			if (block_counter<tmp_client.packages) //Checks if there are remain block to send, then generates the enxt block in the requested file
			{
				this.generatepackage(numpack+1, tmp_client);
			}
			else //If there aren't more packages 
			{
				tmp_client.alive=false;
				this.clear_buffer(tmp_client);
				
				if (tmp_client.timer != null)
				{
					tmp_client.timer.Dispose();
				}

				// The index is checked because clearing the list may have removed the row.
				if (tmp_client.tableind < this.DS.Rows.Count)
				{
					DS[0, tmp_client.tableind].Value = CommandBar.OK;
					DS[3, tmp_client.tableind].Value = "Completed";
					DS[4, tmp_client.tableind].Value = tmp_client.size.ToString()+" bytes";
					DS[6, tmp_client.tableind].Value = "100 %";
				}
				tmp_client.first_server = 0;
				this.AddtextLog("File \""+tmp_client.rdfilename+"\" transferred successfully ("+tmp_client.tmpRemote.ToString()+")");
				this.check_BCancel();
				this.connex.Remove(tmp_client.tmpRemote);
			}
		}

		/// <summary>
		/// Processes an error request
		/// </summary>
		public void error(client tmp_client)
		{
			// An ERROR packet carries its message from offset 4 up to a NUL. Only the low byte of
			// the code, buffer[3], is logged.
			int i=4;
			string errormessage="";

			// When a download is pending and its no-response timer exists, that timer is disposed
			// and the connection is flagged isclient, so the error is shown in the client grid.
			if (timeout != null && this.general_client != null)
			{
				this.timeout.Dispose();
				tmp_client.isclient=true;
			}

			while (tmp_client.buffer[i]!=0x00)
			{
				errormessage=errormessage.Insert(errormessage.Length, Encoding.ASCII.GetString(tmp_client.buffer, i, 1));
				i++;
			}
			if (!tmp_client.isclient)
			{
				// A row is created if the connection never had one, so the error still shows in
				// the grid.
				if (tmp_client.first_server==0) //If it's the first time of the transfer, there is no datagridview row
				{
					tmp_client.first_server=1;

					string[] rowdata = { "", tmp_client.tmpRemote.ToString(),
						tmp_client.rdfilename,
						"Sending ...",
						tmp_client.served,
						tmp_client.size.ToString()+" bytes",
						tmp_client.percent };
					this.AddDG(rowdata);
					tmp_client.tableind=DS.RowCount-1;
				}

				DS[0, tmp_client.tableind].Value = CommandBar.Error;
				DS[3, tmp_client.tableind].Value = "Error";
				this.AddtextLog("Error with connection "+tmp_client.tmpRemote.ToString()+": "+errormessage+" ("+tmp_client.buffer[3].ToString()+"). Connection closed.");
				this.check_BCancel();
			}
			else
			{
				if (tmp_client.first_client==0) //If it's the first time of the transfer, there is no datagridview row
				{
					tmp_client.first_client=1;
					string[] rowdata = { "", tmp_client.tmpRemote.ToString(),
						this.general_client.file_name,
						"Receiving ...",
						"0 bytes",
						"???",
						"0%" };
					this.AddDG_Client(rowdata);
					tmp_client.tableind=DGClient.RowCount-1;
				}


				DGClient[0, tmp_client.tableind].Value = CommandBar.Error;
				DGClient[3, tmp_client.tableind].Value = "Error";
				this.AddtextLog("Error with connection "+tmp_client.tmpRemote.ToString()+": "+errormessage+" ("+tmp_client.buffer[3].ToString()+"). Connection closed.");
				this.check_BCancel_Client();
			}
			if (tmp_client.timer != null)
			{
				tmp_client.timer.Dispose();
			}
			if (tmp_client.timeout != null)
			{
				tmp_client.timeout.Dispose();
			}
			// Every received error ends the connection and clears general_client, then resets the
			// Get button from the direction options.
			tmp_client.alive=false;
			this.clear_buffer(tmp_client);
			this.general_client=null;
			this.connex.Remove(tmp_client.tmpRemote);
			if (this.Optionswindow.RBRec.Checked)
			{
				this.enable_get_button();
			}
			else if (this.Optionswindow.RBTrans.Checked)
			{
				this.disable_get_button();
			}
			else
			{
				this.enable_get_button();
			}
		}

		/// <summary>
		/// Generates the next data package and sends it
		/// </summary>
		/// <param name="packnumber">Package id or Next block number to send</param>
		public void generatepackage(int packnumber, client tmp_client)
		{
			// After block 65535, numbering restarts at 0 and limit_exceeded counts the wrap. For
			// example, ACK 65535 gives packnumber 65536, which becomes 0 with limit_exceeded 1, so
			// pack_ind is 0 + 65535 + 1 = 65536.
			if (packnumber > max_num_packages)
			{
				tmp_client.limit_exceeded++;
				packnumber = 0;
			}

			tmp_client.pack_ind = packnumber+tmp_client.limit_exceeded*max_num_packages+tmp_client.limit_exceeded; // what it was sent

			int numbertoread;
			// The name is checked again for every block, this time against
			// Optionswindow.tftp_path, the folder the file is actually read from.
			if (!path_in_folder(this.Optionswindow.tftp_path, tmp_client.rdfilename))
			{
				generateerror(2, tmp_client); //Access violation error
				return;
			}
			string filepath=this.Optionswindow.tftp_path+tmp_client.rdfilename; //Gets the path of the file to Read from and send to the cliente with a datarq

			byte[] databyte = new byte[tmp_client.pack_size + 4];  //+4 is for the DATARQ header (message type + block number)

			// Block 1 starts at offset 0, and block 3 at 512 bytes starts at 1024. After the first
			// wrap, block number 0 starts at 512 × 65535.
			numbertoread=tmp_client.pack_size*(packnumber-1+tmp_client.limit_exceeded*max_num_packages+tmp_client.limit_exceeded); //Gets the position in the file where to read the block to send

			// Same locked-file retry loop as in readrq, with error 11 sent when error_read is set.
			tmp_client.readtimer= new System.Threading.Timer(new System.Threading.TimerCallback(tmp_client.StartRead_timer), null, 100,300);//if the timer finish, means that there was a timeout while sending the package
			while(!tmp_client.read)
			{
				try
				{
					tmp_client.rd = new FileStream(filepath,FileMode.Open); //Abre el archivo
					tmp_client.StopRead_timer();
				}
				catch (IOException)
				{
				}
			}
			tmp_client.read=false;

			if(!tmp_client.error_read)
			{
			    tmp_client.rd.Seek(numbertoread, SeekOrigin.Begin);  // Go to the cursor position
			    // The last read returns fewer bytes, down to zero when the size is a multiple of
			    // the block size; that block is sent with only the header.
			    int bytes_sent=tmp_client.rd.Read(databyte, 4,tmp_client.pack_size); //Reads the next block in the file and gets the bytes count read
				tmp_client.rd.Close();
			    databyte[0]=0;
			    databyte[1]=3; //Indicates the DATARQ Opcode
			    // The byte casts keep only the low 16 bits of the block number, high byte first.
			    databyte[2]=(byte) (packnumber >> 8);
			    databyte[3]=(byte) packnumber;

			    // Without an OACK this is the first packet of the transfer, so the row and the
			    // timer are created here.
			    if (tmp_client.first_server==0) //If it's the first time of the transfer, there is no datagridview row
			    {

				    tmp_client.first_server=1;

				    string[] rowdata = { "", tmp_client.tmpRemote.ToString(),
					    tmp_client.rdfilename,
					    "Sending ...",
					    tmp_client.served,
					    tmp_client.size.ToString()+" bytes",
					    tmp_client.percent };
				    this.AddDG(rowdata);
				    tmp_client.tableind=DS.RowCount-1;

				    tmp_client.timer= new System.Threading.Timer(new System.Threading.TimerCallback(tmp_client.timeout_Callback), null, 100,300);//if the timer finish, means that there was a timeout while sending the package
			    }

			    // A row showing Waiting returns to Sending and the retry count is refilled. This
			    // is skipped while the grid is being rebuilt, and any error from a stale row index
			    // is ignored.
			    if (!this.clearpressed)
			    {
				    try
				    {
					    if (Convert.ToString(this.DS[3, tmp_client.tableind].Value).Contains("Waiting"))
					    {
						    this.DS[0, tmp_client.tableind].Value = CommandBar.Transfer;
						    this.DS[3, tmp_client.tableind].Value = "Sending ...";
						    tmp_client.retrys = this.Optionswindow.retries;
					    }
				    }
				    catch
				    {
				    }
			    }
			    
				// Sends the package
			    try
			    {

				    // StartTimer is called before every send. If sending fails, pack_ind is set
				    // back to the previous block.
				    tmp_client.StartTimer();
				    s.SendTo(databyte, bytes_sent+4,System.Net.Sockets.SocketFlags.None, tmp_client.tmpRemote);
			    }
			    catch
			    {
					MessageBox.Show("Impossible to send package, maybe server has been closed.", "TFTP Send Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				    tmp_client.pack_ind = packnumber-1+tmp_client.limit_exceeded*max_num_packages+tmp_client.limit_exceeded; // what it was sent
			    }
			    

			}
			else
			{
				tmp_client.error_read=false;
				generateerror(11, tmp_client); //Send error
			}
		}

		/// <summary>
		/// Generates the package error based on the error code
		/// </summary>
		/// <param name="nerror">Error code number</param>
		public void generateerror(int nerror, client tmp_client)
		{

			string errs="";
			// Codes 1 to 7 carry the standard TFTP meanings, and 8 to 12 are this program's own.
			// Any other code sends an empty message.
			switch (nerror) 
			{
				case 1:
					errs = "File not found";
					break;
				case 2:
					errs = "Access violation";
					break;
				case 3:
					errs = "Disk full or allocation exceeded";
					break;
				case 4:
					errs = "Illegal TFTP operation";
					break;
				case 5:
					errs = "Unknown transfer ID";
					break;
				case 6:
					errs = "File already exists";
					break;
				case 7:
					errs = "No such user";
					break;
				case 8:
					errs = "File size exceeds the limit";
					break;
				case 9:
					errs = "File size is 0 bytes";
					break;
				case 10:
					errs = "Transfer canceled by user";
					break;
				case 11:
					errs = "Could't access the file";
					break;
				case 12:
					errs = "Requested file is read only";
					break;
			}
			// The connection is marked dead, the shared buffer zeroed and any pending download
			// forgotten before the packet is built.
			tmp_client.alive=false;
			this.clear_buffer(tmp_client);
			general_client=null;
			if (!tmp_client.isclient)
			{
				// A row is added first if the failing connection never had one, so the error is
				// visible.
				if (tmp_client.first_server==0) //If it's the first time of the transfer, there is no datagridview row
				{
					tmp_client.first_server=1;

					string[] rowdata = { "", tmp_client.tmpRemote.ToString(),
						tmp_client.rdfilename,
						"Sending ...",
						tmp_client.served,
						tmp_client.size.ToString()+" bytes",
						tmp_client.percent };
					this.AddDG(rowdata);
					tmp_client.tableind=DS.RowCount-1;
				}
		
				if (tmp_client.tableind < this.DS.Rows.Count)
				{
					DS[0, tmp_client.tableind].Value = CommandBar.Error;
					DS[3, tmp_client.tableind].Value = "Error";
				}
			}
			else if(this.general_client!=null)
			{
				if (tmp_client.first_client==0) //If it's the first time of the transfer, there is no datagridview row
				{
					tmp_client.first_client=1;
					string[] rowdata = { "", tmp_client.tmpRemote.ToString(),
						this.general_client.file_name,
						"Receiving ...",
						"0 bytes",
						"???",
						"0%" };
					this.AddDG_Client(rowdata);
					tmp_client.tableind=DGClient.RowCount-1;
				}
		
				if (tmp_client.tableind < DGClient.Rows.Count)
				{
					this.DGClient[0, tmp_client.tableind].Value = CommandBar.Error;
					this.DGClient[3, tmp_client.tableind].Value = "Error";
				}
			}
			// The packet is 00 05 00, the code, the message, then a NUL left from array
			// initialisation: "File not found" with code 1 makes 19 bytes. Only the low byte of
			// the code is used.
			this.AddtextLog("Error with connection "+tmp_client.tmpRemote.ToString()+": "+errs+" ("+nerror+"). Connection closed.");
			//Change error message to byte
			byte[] errors = System.Text.Encoding.Default.GetBytes(errs);

			//Join message error to packet
			byte[] package = new byte[errs.Length+5];  //2error bytes, 2error num bytes, el resto del mensaje y uno pa null

			package[0]=0x00;
			package[1]=0x05;
			package[2]=0x00;
			package[3]=(byte)nerror; //set the error number

			//connect both packages

			for (int i=0; i<errs.Length; i++)
			{
				package[i+4]=errors[i];
			}


			//Send error package

			try
			{
				s.SendTo(package, errs.Length+5,System.Net.Sockets.SocketFlags.None, tmp_client.tmpRemote);
			}
			catch
			{
				// If the send fails, the method returns early, leaving the entry in connex and the
				// Get button unchanged.
				MessageBox.Show("Impossible to send error, maybe server has been closed.", "TFTP Send Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if (this.Optionswindow.RBRec.Checked)
			{
				this.enable_get_button();
			}
			else if (this.Optionswindow.RBTrans.Checked)
			{
				this.disable_get_button();
			}
			else
			{
				this.enable_get_button();
			}
			// The entry is removed and the cancel button state is refreshed for the visible tab.
			this.connex.Remove(tmp_client.tmpRemote);
			this.checktabs();
		}

		/// <summary>
		/// Generates the ACK package while transfering since there is a request of write file or for the first package if there are block size negotiation
		/// </summary>
		/// <param name="packnumber">Package block number</param>
		public void generateack(int packnumber, client tmp_client, int rcv)
		{

			// Every ACK sent also stops the no-response timer of a download request.
			if (this.timeout != null)
				this.timeout.Dispose();

			tmp_client.pack_ind=packnumber;

			// ACK packet: 00 04, then the block number high byte first; block 258 gives 00 04 01
			// 02.
			byte[] package = new byte[4];//ACK header 4 bytes

			package[0]=0x00;
			package[1]=0x04;
			package[2]=(byte) (packnumber >> 8);
			package[3]=(byte) packnumber;

			// Send package
			try
			{
				s.SendTo(package, 4,System.Net.Sockets.SocketFlags.None, tmp_client.tmpRemote);
			}
			catch
			{
				// A failed send is ignored without restarting the timer.
				return;
			}
			
			tmp_client.StartTimer_client(); //Restart the timeout counter

			if (this.general_client!=null)
			{
				// The download finishes here: after a 100 ms pause, the row shows Completed and
				// the total received. For example, block 3 at 512 with a 100-byte payload (rcv
				// 104) gives 2 × 512 + 100 = 1124 bytes.
				if (general_client.last_package)
				{
					System.Threading.Thread.Sleep(100);
					this.clear_buffer(tmp_client);
					//Stops the timeout timer
					if (tmp_client.timer != null)
					{
						tmp_client.timer.Dispose();
					}

					if (tmp_client.tableind < this.DGClient.Rows.Count)
					{
						DGClient[0, tmp_client.tableind].Value = CommandBar.OK;
						DGClient[3, tmp_client.tableind].Value = "Completed";
						DGClient[4, tmp_client.tableind].Value = ((packnumber-1)*this.general_client.pack_size+rcv-4).ToString()+" bytes";
						DGClient[6, tmp_client.tableind].Value = "100 %";
					}
					tmp_client.first_client=0;

					this.AddtextLog("File \""+this.general_client.file_name+"\" received successfully ("+tmp_client.tmpRemote.ToString()+")");
					this.check_BCancel_Client();

					// Clearing general_client makes datarq ignore any further DATA, and the entry
					// is removed from connex.
					tmp_client.alive=false;
					this.general_client=null;

					if (this.Optionswindow.RBRec.Checked)
					{
						this.enable_get_button();
					}
					else if (this.Optionswindow.RBTrans.Checked)
					{
						this.disable_get_button();
					}
					else
					{
						this.enable_get_button();
					}
					this.connex.Remove(tmp_client.tmpRemote); //Deletes the clien reference
				}
			}
		}
		#endregion Paquetes

		#region Tabla/Log
		delegate void SetDSCallback(string[] rowds);

		/// <summary>
		/// Adds row in the data grid view for the server transfer list
		/// </summary>
		/// <param name="rowds">Field to add in the datagridview row</param>
		public void AddDG(string[] rowds)
		{
			// Callable from any thread: off the UI thread it calls itself again through Invoke,
			// synchronously, so the row exists when the call returns and callers can read its
			// index as RowCount - 1.
			if (this.InvokeRequired)
			{
				SetDSCallback d = new SetDSCallback(AddDG);
				this.Invoke(d, new object[] { rowds });
			}
			else
			{
				try
				{
					// The new row is selected, scrolled into view and made current. The cancel
					// button follows it only while the server tab is shown, and any grid error is
					// swallowed.
					DS.Rows.Add(rowds);

					DS[0, DS.RowCount-1].Value = CommandBar.Transfer;

					DS.Rows[DS.RowCount-1].Selected=true;

					DS.FirstDisplayedCell = DS.Rows[DS.RowCount-1].Cells[0];

					DS.CurrentCell=DS[0,DS.RowCount-1];


					if (TFTPTab.SelectedTab==TFTPTab.TabPages[0])
					{
						this.check_BCancel();
					}
					else
					{
						BCancel.Enabled=false;
					}
				}
				catch
				{
				}
			}
		}

		delegate void SetDGClientCallback(string[] rowds);
		/// <summary>
		/// Adds row in the data grid view for the client transfer list
		/// </summary>
		/// <param name="rowds">Field to add in the datagridview row</param>
		public void AddDG_Client(string[] rowds)
		{
			// Same as AddDG but for the client grid, where TabPages[1] is the client tab.
			if (this.InvokeRequired)
			{
				SetDGClientCallback delegad = new SetDGClientCallback(AddDG_Client);
				this.Invoke(delegad, new object[] { rowds });
			}
			else
			{
				try
				{
					this.DGClient.Rows.Add(rowds);

					this.DGClient[0, DGClient.RowCount-1].Value = CommandBar.Transfer;

					this.DGClient.Rows[DGClient.RowCount-1].Selected=true;

					this.DGClient.FirstDisplayedCell = DGClient.Rows[DGClient.RowCount-1].Cells[0];

					this.DGClient.CurrentCell=DGClient[0,DGClient.RowCount-1];

					if (TFTPTab.SelectedTab==TFTPTab.TabPages[1])
					{
						this.check_BCancel_Client();
					}
					else
					{
						BCancel.Enabled=false;
					}
				}
				catch
				{
				}
			}
		}

		delegate void RefreshDSCallback(object[] row);
		/// <summary>
		/// Refresh the server datagridview row in which the indicated value belongs 
		/// </summary>
		/// <param name="row">id, sent bytes and progress</param>
		public void RefreshDG(object[] row)
		{
			//El thread que llama al control del DataGridView, pertenece a otro thread diferente al generado por el control
			//Si es un thread diferente hay que cambiar la forma de llamarlo en vez de hacerlo directamente, se hace por medio de un delegado 
			//que es llamado de manera seguro usando el método Invoke

			if (this.DS.InvokeRequired)
			{
				// row[0] must be a key still present in connex, whose tableind picks the row;
				// row[1] and row[2] go to the bytes-sent and progress columns.
				RefreshDSCallback d = new RefreshDSCallback(RefreshDG);
				this.Invoke(d, new object[] { row });
			}
			else
			{
				DS[4, ((client)this.connex[row[0]]).tableind].Value = row[1].ToString();
				DS[6, ((client)this.connex[row[0]]).tableind].Value = row[2].ToString();
			}
			
		}

		delegate void RefreshDSClientCallback(object[] row);
		/// <summary>
		/// Refresh the client datagridview row in which the indicated value belongs 
		/// </summary>
		/// <param name="row">id, sent bytes and progress</param>
		public void RefreshDG_Client(object[] row)
		{
			//El thread que llama al control del DataGridView, pertenece a otro thread diferente al generado por el control
			//Si es un thread diferente hay que cambiar la forma de llamarlo en vez de hacerlo directamente, se hace por medio de un delegado 
			//que es llamado de manera seguro usando el método Invoke

			if (this.DGClient.InvokeRequired)
			{
				// Like RefreshDG, but only the bytes column is updated.
				RefreshDSClientCallback d = new RefreshDSClientCallback(RefreshDG_Client);
				this.Invoke(d, new object[] { row });
			}
			else
			{
				DGClient[4, ((client)this.connex[row[0]]).tableind].Value = row[1].ToString();
			}
			
		}
		
		delegate void SetLogCallback(string line);
		/// <summary>
		/// Adds a new text line in the log
		/// </summary>
		/// <param name="line">Text to add</param>
		public void AddtextLog(string line)
		{
			if (this.ELog.InvokeRequired)
			{
				SetLogCallback d = new SetLogCallback(AddtextLog);
				this.Invoke(d, new object[] { line });
			}
			else
			{
				// Removing the first ten characters of the local date-time string leaves the time
				// when the culture prints a ten-character date such as dd/MM/yyyy.
				this.ELog.AppendText(System.DateTime.Now.ToString().Remove(0,10) + " - " + line+"\r\n");
			}
		}

		/// <summary>
		/// Clears the dead connections from the active ones or the Log
		/// </summary>
		private void BClearList_Click(object sender, System.EventArgs e)
		{
			// Tab 0 rebuilds the server grid, tab 1 rebuilds the client grid, and tab 2 clears the
			// log. clearpressed and the disabled cancel button keep other code off the rows while
			// they are rebuilt.
			this.clearpressed = true;
			this.BCancel.Enabled = false;
			if (this.TFTPTab.SelectedIndex == 0)
			{
				Hashtable tmpclients = new Hashtable(this.DS.Rows.Count); //List of connections without duplicates
				EndPoint[] connectlist = new EndPoint[this.DS.Rows.Count]; //list of connections

                //Generate a list with all the connections sorted without comparing they client ID

				for (int i=0; i<this.DS.Rows.Count; i++)
				{
					// The endpoint text a.b.c.d:port is split at the last colon. Only the first
					// row for each endpoint is kept in connectlist; later duplicates leave a null
					// slot.
					string strip = this.DS[1, i].Value.ToString();
					EndPoint key = new IPEndPoint(IPAddress.Parse(strip.Substring(0,strip.LastIndexOf(":"))),Convert.ToInt32(strip.Substring(strip.LastIndexOf(":")+1)));
					if (!tmpclients.ContainsKey(key))
					{
						tmpclients.Add(key, key);
						connectlist[i] = key;
					}
				}

				// Only endpoints still in connex, alive and of the matching direction get a row
				// back, in their old order, with tableind pointed at the new row. Finished and
				// failed rows disappear.
				DS.Rows.Clear(); //Clear the list

				for (int i=0;i<connectlist.Length;i++)
				{

					if (!(connectlist[i]==null))
					{
						if (this.connex.ContainsKey(connectlist[i]))
						{
							if (!((client)this.connex[connectlist[i]]).isclient)
							{
								if ( ((client)this.connex[connectlist[i]]).alive)
								{
									((client)this.connex[connectlist[i]]).tableind=-1;
									string[] rowdata = new string[7];
									rowdata[0]="";
									rowdata[1]=((client)this.connex[connectlist[i]]).tmpRemote.ToString();
									rowdata[2]=((client)this.connex[connectlist[i]]).rdfilename;
									if (((client)this.connex[connectlist[i]]).retry)
									{
										// A connection in retry shows Waiting with retrys + 1 and
										// the waiting icon.
										rowdata[3]="Waiting... "+(((client)this.connex[connectlist[i]]).retrys +1);
									}
									else
									{
										rowdata[3]="Sending ...";
									}
									rowdata[4]=((client)this.connex[connectlist[i]]).served;
									rowdata[5]=((client)this.connex[connectlist[i]]).size.ToString()+" bytes";
									rowdata[6]=((client)this.connex[connectlist[i]]).percent;
									this.AddDG(rowdata);
									((client)this.connex[connectlist[i]]).tableind=DS.RowCount-1;

									if (((client)this.connex[connectlist[i]]).retry)
									{
										this.DS[0, ((client)this.connex[connectlist[i]]).tableind].Value = CommandBar.Waiting;
									}
									else
									{
										this.DS[0, ((client)this.connex[connectlist[i]]).tableind].Value = CommandBar.Transfer;
									}
								}
							}
						}
					}
				}
			}
			else if (this.TFTPTab.SelectedIndex == 1)
			{
				Hashtable tmpclients = new Hashtable(this.DGClient.Rows.Count); //List of connections without duplicates
				EndPoint[] connectlist = new EndPoint[this.DGClient.Rows.Count]; //list of connections

                //Generate a list with all the connections sorted without comparing they client ID

				for (int i=0; i<this.DGClient.Rows.Count; i++)
				{
					// Same rebuild for the client grid; the file name comes from the pending
					// download when there is one.
					string strip = this.DGClient[1, i].Value.ToString();
					EndPoint key = new IPEndPoint(IPAddress.Parse(strip.Substring(0,strip.LastIndexOf(":"))),Convert.ToInt32(strip.Substring(strip.LastIndexOf(":")+1)));
					if (!tmpclients.ContainsKey(key))
					{
						tmpclients.Add(key, key);
						connectlist[i] = key;
					}
				}

				DGClient.Rows.Clear();

				for (int i=0;i<connectlist.Length;i++)
				{

					if (!(connectlist[i]==null))
					{
						if (this.connex.ContainsKey(connectlist[i]))
						{
							if (((client)this.connex[connectlist[i]]).isclient)
							{
								if (((client)this.connex[connectlist[i]]).alive)
								{
									((client)this.connex[connectlist[i]]).tableind=-1;

									string[] rowdata = new string[7];
									rowdata[0]="";
									rowdata[1]= ((client)this.connex[connectlist[i]]).tmpRemote.ToString();
									if (general_client!=null)
									{
										rowdata[2]=this.general_client.file_name;
									}
									else
									{
										rowdata[2]=((client)this.connex[connectlist[i]]).wrfilename;
									}
									if (((client)this.connex[connectlist[i]]).retry)
									{
										rowdata[3]="Waiting... "+(((client)this.connex[connectlist[i]]).retrys+1);
									}
									else
									{
										rowdata[3]="Sending ...";
									}
									rowdata[4]=((client)this.connex[connectlist[i]]).served;
									rowdata[5]=((client)this.connex[connectlist[i]]).size.ToString()+" bytes";
									rowdata[6]=((client)this.connex[connectlist[i]]).percent;
									this.AddDG_Client(rowdata);
									((client)this.connex[connectlist[i]]).tableind=DGClient.RowCount-1;
									if (((client)this.connex[connectlist[i]]).retry)
									{
										this.DGClient[0, ((client)this.connex[connectlist[i]]).tableind].Value = CommandBar.Waiting;
									}
									else
									{
										this.DGClient[0, ((client)this.connex[connectlist[i]]).tableind].Value = CommandBar.Transfer;
									}
								}
							}
						}
					}
				}
			}
			else if (this.TFTPTab.SelectedIndex == 2)
			{
				this.ELog.Clear();
			}
			this.clearpressed = false;
		}

		/// <summary>
		/// Put the default tooltips of the clear button depending of which tab is actually selected and buttons enable/disable status.
		/// </summary>
		private void TFTPTab_TabIndexChanged(object sender, System.EventArgs e)
		{
			// Moves the current cell to the newest row and recomputes the cancel button for the
			// grid shown. On the log tab it disables cancel and puts the caret at the end of the
			// log.
			if (TFTPTab.SelectedTab==TFTPTab.TabPages[0])
			{
				this.BClearList.ToolTipText = "Clear dead connections";
				if (DS.RowCount>0)
				{
					DS.CurrentCell = DS[0, DS.RowCount-1];
					DS.FirstDisplayedCell = DS.CurrentCell;
				}
				if (DS.Rows.Count>0)
				{
					check_BCancel();
				}
				else
				{
					BCancel.Enabled = false;
				}
			}
			else if (TFTPTab.SelectedTab==TFTPTab.TabPages[1])
			{
				this.BClearList.ToolTipText = "Clear dead connections";
				if (DGClient.RowCount>0)
				{
					DGClient.CurrentCell = DGClient[0, DGClient.RowCount-1];
					DGClient.FirstDisplayedCell = DGClient.CurrentCell;
				}
				if (DGClient.Rows.Count>0)
				{
					check_BCancel_Client();
				}
				else
				{
					BCancel.Enabled = false;
				}
			}
			else if (TFTPTab.SelectedTab==TFTPTab.TabPages[2])
			{
				BCancel.Enabled = false;
				this.BClearList.ToolTipText = "Clear log";
				this.ELog.Focus();
				this.ELog.AppendText("");
				this.ELog.SelectionStart = this.ELog.TextLength;
			}
		}

		/// <summary>
		/// Updates the index of the sent file row on server connections datagridview when the user sort the list 
		/// </summary>
		private void DS_Sorted(object sender, System.EventArgs e)
		{
			// A sort moves rows, so each live server connection's tableind is pointed at its new
			// row. When several rows show the same endpoint, the last one wins.
			this.clearpressed = true;

			string strip="";
			for (int i=0; i<this.DS.Rows.Count; i++)
			{
				strip = this.DS[1, i].Value.ToString();
				EndPoint id = new IPEndPoint(IPAddress.Parse(strip.Substring(0,strip.LastIndexOf(":"))),Convert.ToInt32(strip.Substring(strip.LastIndexOf(":")+1)));
				if (this.connex.Contains(id))
				{
					if (!((client)this.connex[id]).isclient)
					{
						((client)this.connex[id]).tableind = i;
					}
				}
				
			}
			this.clearpressed = false;
		}

		/// <summary>
		/// Updates the index of the received file row on client connections datagridview when the user sort the list 
		/// </summary>
		private void DGClient_Sorted(object sender, System.EventArgs e)
		{
			// For the client grid only rows still Receiving or Waiting are matched, so old
			// finished rows of the same endpoint do not take the index.
			this.clearpressed = true;

			string strip="";
			for (int i=0; i<this.DGClient.Rows.Count; i++)
			{
				strip = this.DGClient[1, i].Value.ToString();
				EndPoint id = new IPEndPoint(IPAddress.Parse(strip.Substring(0,strip.LastIndexOf(":"))),Convert.ToInt32(strip.Substring(strip.LastIndexOf(":")+1)));
				if (this.connex.Contains(id))
				{
					if (Convert.ToString(this.DGClient[3, i].Value).Contains("Receiving") || Convert.ToString(this.DGClient[3, i].Value).Contains("Waiting"))
					{
						if (((client)this.connex[id]).isclient)
						{
							((client)this.connex[id]).tableind = i;
						}
					}
				}
			}
			this.clearpressed = false;
		}

		/// <summary>
		/// Cancel the file transfer
		/// </summary>
		private void BCancel_Click(object sender, System.EventArgs e)
		{
			this.clearpressed=true;
			// Cancels the connection on the selected row of the visible grid, found by parsing its
			// endpoint text. With the server running, generateerror(10) notifies the peer and
			// closes the entry; with it stopped, the entry is only marked dead. Either way the
			// timer stops, the row shows Canceled and the entry leaves connex.
			if (TFTPTab.SelectedIndex==0 && DS.SelectedCells.Count > 0)
			{
				string strip = DS[1, DS.CurrentRow.Index].Value.ToString();
				EndPoint id = new IPEndPoint(IPAddress.Parse(strip.Substring(0,strip.LastIndexOf(":"))),Convert.ToInt32(strip.Substring(strip.LastIndexOf(":")+1)));
				if (this.connex.Contains(id))
				{
					client tmp_client = (client)this.connex[id];

					if (!this.sclosed)
					{
						this.generateerror(10, tmp_client);
					}
					else
					{
						tmp_client.alive=false;
						this.clear_buffer(tmp_client);
					}
					if (tmp_client.timer != null)
					{
						tmp_client.timer.Dispose();
					}
					DS[0, DS.CurrentRow.Index].Value = CommandBar.Error;
					DS[3, DS.CurrentRow.Index].Value = "Canceled";
					connex.Remove(id);
					BCancel.Enabled = false;
				}
			}
			else if (TFTPTab.SelectedIndex==1 && DGClient.SelectedCells.Count>0)
			{
				string strip = DGClient[1, DGClient.CurrentRow.Index].Value.ToString();
				EndPoint id = new IPEndPoint(IPAddress.Parse(strip.Substring(0,strip.LastIndexOf(":"))),Convert.ToInt32(strip.Substring(strip.LastIndexOf(":")+1)));
				if (this.connex.Contains(id))
				{
					client tmp_client = (client)this.connex[id];

					if (!this.sclosed)
					{
						this.generateerror(10, tmp_client);
					}
					else
					{
						tmp_client.alive=false;
						this.clear_buffer(tmp_client);
						// With the server stopped no error can be sent, so the pending download is
						// forgotten here.
						general_client=null;

					}
					if (tmp_client.timer != null)
					{
						tmp_client.timer.Dispose();
					}
					DGClient[0, DGClient.CurrentRow.Index].Value = CommandBar.Error;
					DGClient[3, DGClient.CurrentRow.Index].Value = "Canceled";
					connex.Remove(id);
					BCancel.Enabled = false;
				}
			}
			else
			{
				BCancel.Enabled = false;
			}

			this.clearpressed = false;
		}

		/// <summary>
		/// Enables/disables the cancel button when selecion has been changed
		/// </summary>
		private void DS_SelectionChanged(object sender, System.EventArgs e)
		{
			this.check_BCancel();
		}

		/// <summary>
		/// Enables/disables the cancel button when selecion has been changed
		/// </summary>
		private void DGClient_SelectionChanged(object sender, System.EventArgs e)
		{
			this.check_BCancel_Client();
		}

		delegate void CheckCancelCallback();
		/// <summary>
		/// Enables the cancel button if the selected connection on the server list is active
		/// </summary>
		public void check_BCancel()
		{
			// Cancel is enabled only when the current row's status contains Sending or Waiting, so
			// these status strings tie the transfer code to this button. With no current row, the
			// button is left unchanged.
			if (DS.InvokeRequired)
			{
				CheckCancelCallback d = new CheckCancelCallback(check_BCancel);
				this.Invoke(d, new object[] { });
			}
			else
			{
				if (DS.CurrentRow!=null)
				{
					if (DS.CurrentRow.Index != -1)
					{
						if (Convert.ToString(DS[3, DS.CurrentRow.Index].Value).Contains("Sending") || Convert.ToString(DS[3, DS.CurrentRow.Index].Value).Contains("Waiting"))
						{
							BCancel.Enabled = true;
						}
						else
						{
							BCancel.Enabled = false;
						}
					}
				}
			}
		}

		delegate void CheckCancelClientCallback();
		/// <summary>
		/// Enables the cancel button if the selected connection on the client list is active
		/// </summary>
		public void check_BCancel_Client()
		{
			// Client-grid version of check_BCancel, keyed on Receiving or Waiting.
			if (DGClient.InvokeRequired)
			{
				CheckCancelClientCallback d = new CheckCancelClientCallback(check_BCancel_Client);
				this.Invoke(d, new object[] { });
			}
			else
			{
				if (DGClient.CurrentRow!=null)
				{
					if (DGClient.CurrentRow.Index != -1)
					{
						if (Convert.ToString(DGClient[3, DGClient.CurrentRow.Index].Value).Contains("Receiving") || Convert.ToString(DGClient[3, DGClient.CurrentRow.Index].Value).Contains("Waiting"))
						{
							BCancel.Enabled = true;
						}
						else
						{
							BCancel.Enabled = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears all the message of the buffer
		/// </summary>
		/// <param name="tmp_client">client object which client to clear</param>
		public void clear_buffer(client tmp_client)
		{
			// Because every client's buffer is the listener's single receive array, this zeroes
			// the packet storage shared by all connections.
			for (int i=0 ; i <tmp_client.buffer.Length; i++)
			{
				tmp_client.buffer[i] = 0x00;
			}
		}


		/// <summary>
		/// Saves the log in the path selected by the user
		/// </summary>
		private void BSave_Click(object sender, System.EventArgs e)
		{
			// Opens the save dialog in the configured log folder; SDLog_FileOk writes the file.
			this.SDLog.InitialDirectory = this.get_element("LogDir");
			this.SDLog.ShowDialog();
		}

		/// <summary>
		/// Writes the log to the file selected by the user in the save window
		/// </summary>
		private void SDLog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{

			// Overwrites the chosen file. The header keeps the first 16 characters of the local
			// date-time string, which in a dd/MM/yyyy HH:mm layout is the date plus hours and
			// minutes.
			using (StreamWriter sw = new StreamWriter(this.SDLog.FileName, false)) 
			{
				sw.WriteLine("-------------------------------");
				sw.WriteLine("TFTP Log: " + DateTime.Now.ToString().Remove(16));
				sw.WriteLine("-------------------------------");
				sw.Write("\r\n");
				sw.Write(this.ELog.Text);
				sw.Close();
			}
		}

		/// <summary>
		/// Sets the configuration of the remote server file to get and starts the
		/// connection
		/// </summary>
		private void BGetFile_Click(object sender, System.EventArgs e)
		{
			bool change=false;
			// The request is sent from the server socket so that the remote server's replies reach
			// listen, which is why the server must be running.
			if (this.s == null)
			{
				MessageBox.Show("You must start the TFTP Server to receive a file.", "Connection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				if (this.Optionswindow.rectrans == 1 || this.Optionswindow.rectrans == 3)
				{
					this.BGetFile.Enabled = false;
					string remotefile = get_element("RemoteFile");
					string remoteip = get_element("ServerIP");
					string remoteport = get_element("ServerPort");
					string localpath = get_element("LocalFileFolder");
					string packsize= get_element("PackageSize");
					string mode = "octet";

					// Settings that cannot be parsed become IPAddress.None and port 0, so the
					// lookup below can run before validation.
					EndPoint id = new IPEndPoint(this.valid_ip(remoteip) ? IPAddress.Parse(remoteip) : IPAddress.None,this.valid_port(remoteport) ? Convert.ToInt32(remoteport) : 0);

					this.canceled=false;
					// An existing server-side entry for that endpoint blocks the request, while a
					// stale client-side one is discarded by search_active_connection.
					if (!this.search_active_connection(id))
					{
						if (remotefile=="")
						{
							MessageBox.Show("There is not any file configured to receive from the server.", "Remote File error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						else if (remoteip=="")
						{
							MessageBox.Show("Remote Server IP is not configured.", "Remote Server configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						else if (!this.valid_ip(remoteip))
						{
							MessageBox.Show("Remote Server IP is not valid.", "Remote Server configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						else if (remoteport=="")
						{
							MessageBox.Show("Remote Server port is not configured.", "Remote Server configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						else if (!this.valid_port(remoteport))
						{
							MessageBox.Show("Remote Server port is not valid.", "Remote Server configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						else if (localpath=="")
						{
							MessageBox.Show("Local received files folder is not configured.", "Client configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						else if (localpath.IndexOf(":\\") == -1)
						{
							MessageBox.Show("Local received files folder is not valid.", "Client configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						else if (!this.valid_port(packsize))
						{
							MessageBox.Show("Package size transmit is not valid.", "Client configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						else
						{

							if (!Directory.Exists(localpath))
							{
								Directory.CreateDirectory(localpath);
							}

							byte[] filename = System.Text.Encoding.Default.GetBytes(remotefile);
							byte[] modebyte = System.Text.Encoding.Default.GetBytes(mode);
							byte[] blksizebyte = System.Text.Encoding.Default.GetBytes("blksize");
							byte[] packsizebyte = System.Text.Encoding.Default.GetBytes(packsize);
							byte[] package;

							// The RRQ is 00 01, file name, NUL, "octet", NUL, plus "blksize", NUL,
							// value, NUL when the size is not 512. The NULs come from the
							// zero-filled array, since pos only skips over them. A file a.bin with
							// size 1024 needs 5 + 5 + 7 + 4 + 6 = 27 bytes, and with 512 only 5 +
							// 5 + 4 = 14.
							if (!packsize.Equals("512"))
							{
								package = new byte[remotefile.Length+modebyte.Length+"blksize".Length+packsize.Length+6];  //6 bytes to separate between message fields and blksize opcode.
							}
							else
							{
								package = new byte[remotefile.Length+modebyte.Length+4];  //Default block size no negotiation required.
							}
							package[0]=0x00;
							package[1]=0x01; //RRQ Package op code

							int pos=2;

							//File name
							for (int i=0;i<remotefile.Length;i++)
							{
								package[pos] = filename[i];
								pos++;
							}
							pos++;

							//Transmit mode
							for (int i=0;i<mode.Length;i++)
							{
								package[pos] = modebyte[i];
								pos++;
							}
							pos++;

							if (!packsize.Equals("512"))
							{
								//block size string
								for (int i=0;i<"blksize".Length;i++)
								{
									package[pos] = blksizebyte[i];
									pos++;
								}
								pos++;

								//value of block size
								for (int i=0;i<packsizebyte.Length;i++)
								{
									package[pos] = packsizebyte[i];
									pos++;
								}
								pos++;
							}

							this.general_client=new client_server();
							// localpath is joined directly to the remote name, so it needs a
							// trailing backslash for the file to land inside that folder.
							this.general_client.wrfilename=localpath+remotefile;
							this.general_client.pack_size=Convert.ToInt32(packsize);
							this.general_client.file_name=remotefile;

							try
							{
								// One-shot timer: it fires once after 1000 ms (period -1) unless a
								// reply disposes it. It is started before sending so that a quick
								// reply can cancel it.
								this.timeout = new System.Threading.Timer(new System.Threading.TimerCallback(this.timeout_Callback), null, 1000,-1);
								s.SendTo(package, package.Length,System.Net.Sockets.SocketFlags.None, id);
								change=true;
								TFTPTab.SelectedIndex=1;
							}
							catch
							{
								MessageBox.Show("Couldn't connect to the remote TFTP Server.", "Connection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								this.BGetFile.Enabled =true;
							}
						}
						// change stays false when validation or sending failed, and the Get button
						// is then enabled again.
						if (!change)
						{
							this.BGetFile.Enabled = true;
						}
					}
					else
					{
						MessageBox.Show("Already exists a connection that uses the remote IP Address '"+remoteip+"' and port 69.", "Connection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						this.BGetFile.Enabled = true;
					}
				}
				else
				{
					MessageBox.Show("Your security configuration doesn't allow files reception.", "Transfer error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		public void timeout_Callback(Object state)
		{
			// Runs on a thread-pool thread when no server answered within a second; the button
			// helpers marshal back to the UI thread. general_client is left as it was.
			if (this.timeout != null)
			{
				this.timeout.Dispose();
			}
			string remoteip = get_element("ServerIP");
			MessageBox.Show("Doesn't appear to be a TFTP Server running at "+remoteip+". Try again with a different configuration.", "Connection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			if (!this.sclosed)
			{
				if (this.Optionswindow.RBRec.Checked)
				{
					this.enable_get_button();
				}
				else if (this.Optionswindow.RBTrans.Checked)
				{
					this.disable_get_button();
				}
				else
				{
					this.enable_get_button();
				}
			}
		}
		#endregion Tabla/Log

		#region Validaciones
		/// <summary>
		/// Check if a given IP address is valid 
		/// </summary>
		/// <param name="ip">IP address to valid</param>
		/// <returns>True if IP is valid, False if otherwise</returns>
		public bool valid_ip(string ip)
		{
			// Each of the four parts matches a number from 0 to 255; an empty string is rejected
			// before the match.
			string regex = @"([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])";
			Regex theReg = new Regex(regex);
			bool valid = false;
			if (ip == "")
			{
				valid = false;
			}
			else
			{
				valid = theReg.IsMatch(ip);
			}
			return valid;
		}

		/// <summary>
		/// Check if a requested file name resolves to a path inside the given folder
		/// </summary>
		private static bool path_in_folder(string folder, string name)
		{
			try
			{
				// Both paths are made absolute, and the name passes only if the result is longer
				// than the folder and starts with it, ignoring case: folder C:\tftp\ with a.bin
				// passes, while ..\x resolves to C:\x and fails. An empty folder means the current
				// directory. The name is appended directly, so the folder must end with a
				// separator, and any path exception counts as outside.
				string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." + Path.DirectorySeparatorChar : folder);
				string full = Path.GetFullPath(folder + name);
				return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Check if a given port is valid
		/// Converting and check if an error itis thrown
		/// </summary>
		/// <param name="port">Port to valid</param>
		/// <returns>True if port is valid, False if otherwise</returns>
		public bool valid_port(string port)
		{
			// Only checks that the text parses as a 32-bit integer, so values like -5 or 70000
			// pass. It is also used for the block size setting.
			bool valid = false;
			try
			{
				Convert.ToInt32(port);
				valid = true;
			}
			catch
			{
				valid = false;
			}
			return valid;
		}

		/// <summary>
		/// Check if a connection to a remote ip already exists
		/// </summary>
		/// <param name="ipend">Remote ip address to check</param>
		/// <returns>True if the remote ip exists, False if otherwise</returns>
		public bool search_active_connection(EndPoint ipend)
		{
			// True only for a live server-side entry at that endpoint. A client-side entry there
			// is treated as stale: its timers stop, it is removed, the pending download is
			// cleared, and false is returned.
			if (this.connex.Contains(ipend))
			{
				if (!((client)this.connex[ipend]).isclient)
				{
					return true;
				}
				else
				{
					((client)this.connex[ipend]).alive=false;
					if (((client)this.connex[ipend]).timer != null)
					{
						((client)this.connex[ipend]).timer.Dispose();
					}
					if (((client)this.connex[ipend]).timeout != null)
					{
						((client)this.connex[ipend]).timeout.Dispose();
					}
					this.connex.Remove(ipend);
					this.general_client = null;
					return false;
				}
			}
			return false;
		}

		delegate void EnableGetB();

		/// <summary>
		/// Changes the visible status of the get files button
		/// </summary>
		public void enable_get_button()
		{
			// Works from any thread, so timer and listener threads can change the button.
			if (this.InvokeRequired)
			{
				EnableGetB d = new EnableGetB(enable_get_button);
				this.Invoke(d);
			}
			else
			{
				this.BGetFile.Enabled=true;
			}
		}

		delegate void DisableGetB();
		/// <summary>
		/// Changes the visible status of the get files button
		/// </summary>
		public void disable_get_button()
		{
			if (this.InvokeRequired)
			{
				DisableGetB d = new DisableGetB(disable_get_button);
				this.Invoke(d);
			}
			else
			{
				this.BGetFile.Enabled=false;
			}
		}

		delegate void CheckTabCallback();
		/// <summary>
		/// Changes the visible status of the cancel button depending on which 
		/// tab is selected
		/// </summary>
		public void checktabs()
		{
			// Refreshes the cancel button for the server or client tab; on the log tab nothing
			// changes.
			if (this.InvokeRequired)
			{
				CheckTabCallback d = new CheckTabCallback(checktabs);
				this.Invoke(d);
			}
			else
			{
				if (TFTPTab.SelectedIndex==0)
				{
					check_BCancel();
				}
				else if (TFTPTab.SelectedIndex==1)
				{
					check_BCancel_Client();
				}
			}
		}

		delegate void EnabletbarCallback();
		/// <summary>
		/// Enables the toolbar
		/// </summary>
		public void enable_tbar()
		{
			// Used by datarq to unlock the toolbar once the overwrite question has been answered.
			if (this.toolStrip1.InvokeRequired)
			{
				EnabletbarCallback d = new EnabletbarCallback(enable_tbar);
				this.Invoke(d);
			}
			else
			{
				this.toolStrip1.Enabled=true;
			}
		}

		delegate void DisabletbarCallback();
		/// <summary>
		/// Disables the toolbar
		/// </summary>
		public void disable_tbar()
		{
			if (this.toolStrip1.InvokeRequired)
			{
				DisabletbarCallback d = new DisabletbarCallback(disable_tbar);
				this.Invoke(d);
			}
			else
			{
				this.toolStrip1.Enabled=false;
			}
		}
		#endregion Validaciones
	}
}
