/*
 * Edits the TFTP program's settings in a tabbed form and stores them as an XML file at the owning
 * TFTPWindow's confdir plus configname. The constructor loads the current values into the controls
 * through twindow.get_element, and every edit routed through Options_Changed sets the changed
 * flag. Apply, OK, Cancel and form closing all go through appchanges, which checks the folders
 * with all_is_ok and writes the file with save_changes. When the server is running, appchanges
 * also stops and restarts it. If loading fails, the file is deleted, the window rebuilds its
 * configuration and loading runs again.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace TFTP_Server
{
public class TFTPOptions : System.Windows.Forms.Form
{
	private System.ComponentModel.IContainer components = null;
	private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
	private System.Windows.Forms.GroupBox GBTraffic;
	public System.Windows.Forms.RadioButton RBRectrans;
	public System.Windows.Forms.RadioButton RBTrans;
	public System.Windows.Forms.RadioButton RBRec;
	private System.Windows.Forms.Button button1;
	private System.Windows.Forms.Button button2;
	private System.Windows.Forms.Button button3;
	private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog2;
	private System.Windows.Forms.TabControl tabControl1;
	private System.Windows.Forms.TabPage tabPage2;
	private System.Windows.Forms.GroupBox GBConnections;
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.Label label3;
	private System.Windows.Forms.Label label2;
	private System.Windows.Forms.NumericUpDown NCon;
	private System.Windows.Forms.NumericUpDown NWait;
	private System.Windows.Forms.TabPage TBPServer;
	private System.Windows.Forms.GroupBox GBSoptios;
	public System.Windows.Forms.CheckBox CBPNeg;
	private System.Windows.Forms.GroupBox GBExported;
	private System.Windows.Forms.TextBox EDir;
	private System.Windows.Forms.Button BBrowse;
	private System.Windows.Forms.Button BDefault;
	private System.Windows.Forms.TabPage TBPClient;
	private System.Windows.Forms.GroupBox GBClientConfig;
	private System.Windows.Forms.Label label9;
	private System.Windows.Forms.TextBox TBFileName;
	private System.Windows.Forms.Label label10;
	private System.Windows.Forms.ComboBox CBPackage;
	private System.Windows.Forms.TextBox TBLocalFolder;
	private System.Windows.Forms.Label label11;
	private System.Windows.Forms.Button BBrowseLocal;
	private System.Windows.Forms.GroupBox GBServerConfig;
	private System.Windows.Forms.Label label12;
	private System.Windows.Forms.TextBox TBIP;
	private System.Windows.Forms.TextBox TBPort;
	private System.Windows.Forms.Label label4;
	private System.Windows.Forms.TextBox textBox1;
	private System.Windows.Forms.Label label5;
	private System.Windows.Forms.ComboBox comboBox1;
	private System.Windows.Forms.TextBox textBox2;
	private System.Windows.Forms.Label label6;
	private System.Windows.Forms.Button button4;
	private System.Windows.Forms.Label label7;
	private System.Windows.Forms.Label label8;
	private System.Windows.Forms.Button button5;
	private System.Windows.Forms.TextBox textBox3;
	private System.Windows.Forms.TextBox textBox4;
	private System.Windows.Forms.TextBox EDir2;
	private System.Windows.Forms.Button BBrowse2;
	private System.Windows.Forms.Label label15;
	private System.Windows.Forms.Label label14;
	private System.Windows.Forms.Label LStatus;
	private System.Windows.Forms.FolderBrowserDialog FBDLocal;
	public System.Windows.Forms.CheckBox CBNpackages;
	
	/// <summary>
	/// Owning main window; supplies the config location, get_element, config() and the server
	/// start/stop members used here, so it must be set before configoptions runs.
	/// </summary>
	private TFTPWindow twindow;
	/// <summary>
	/// True once any watched control changes; cleared by save_changes, by the constructor after
	/// loading, and when the user discards changes on Cancel.
	/// </summary>
	public bool changed;
	/// <summary>
	/// Traffic mode code shared with the file's Rectrans element: 1 receive only, 2 transmit only,
	/// 3 both.
	/// </summary>
	public int rectrans;
	
	/// <summary>
	/// Mirrors of NCon, EDir and NWait, refreshed on load and on save; they keep these initial
	/// values until configoptions runs.
	/// </summary>
	public int max_conex = 5;
	public int retries = 5;
	public string tftp_path = "";
	
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}
	
	/// <summary>
	/// Builds the Security, Server and Client tabs and the bottom buttons. NCon allows 1 to 10 and
	/// NWait 1 to 20, both ReadOnly so users change them only with the arrows; assigning a value
	/// outside those ranges from code throws. TBPort is hidden but its text is still saved.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TFTPOptions));
		this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
		this.GBTraffic = new System.Windows.Forms.GroupBox();
		this.LStatus = new System.Windows.Forms.Label();
		this.RBRectrans = new System.Windows.Forms.RadioButton();
		this.RBTrans = new System.Windows.Forms.RadioButton();
		this.RBRec = new System.Windows.Forms.RadioButton();
		this.button1 = new System.Windows.Forms.Button();
		this.button2 = new System.Windows.Forms.Button();
		this.button3 = new System.Windows.Forms.Button();
		this.folderBrowserDialog2 = new System.Windows.Forms.FolderBrowserDialog();
		this.tabControl1 = new System.Windows.Forms.TabControl();
		this.tabPage2 = new System.Windows.Forms.TabPage();
		this.GBConnections = new System.Windows.Forms.GroupBox();
		this.NWait = new System.Windows.Forms.NumericUpDown();
		this.label3 = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.NCon = new System.Windows.Forms.NumericUpDown();
		this.label1 = new System.Windows.Forms.Label();
		this.TBPServer = new System.Windows.Forms.TabPage();
		this.GBSoptios = new System.Windows.Forms.GroupBox();
		this.CBNpackages = new System.Windows.Forms.CheckBox();
		this.CBPNeg = new System.Windows.Forms.CheckBox();
		this.GBExported = new System.Windows.Forms.GroupBox();
		this.EDir2 = new System.Windows.Forms.TextBox();
		this.BBrowse2 = new System.Windows.Forms.Button();
		this.label15 = new System.Windows.Forms.Label();
		this.label14 = new System.Windows.Forms.Label();
		this.EDir = new System.Windows.Forms.TextBox();
		this.BBrowse = new System.Windows.Forms.Button();
		this.TBPClient = new System.Windows.Forms.TabPage();
		this.GBClientConfig = new System.Windows.Forms.GroupBox();
		this.label9 = new System.Windows.Forms.Label();
		this.TBFileName = new System.Windows.Forms.TextBox();
		this.label10 = new System.Windows.Forms.Label();
		this.CBPackage = new System.Windows.Forms.ComboBox();
		this.TBLocalFolder = new System.Windows.Forms.TextBox();
		this.label11 = new System.Windows.Forms.Label();
		this.BBrowseLocal = new System.Windows.Forms.Button();
		this.GBServerConfig = new System.Windows.Forms.GroupBox();
		this.label12 = new System.Windows.Forms.Label();
		this.TBIP = new System.Windows.Forms.TextBox();
		this.TBPort = new System.Windows.Forms.TextBox();
		this.BDefault = new System.Windows.Forms.Button();
		this.label4 = new System.Windows.Forms.Label();
		this.textBox1 = new System.Windows.Forms.TextBox();
		this.label5 = new System.Windows.Forms.Label();
		this.comboBox1 = new System.Windows.Forms.ComboBox();
		this.textBox2 = new System.Windows.Forms.TextBox();
		this.label6 = new System.Windows.Forms.Label();
		this.button4 = new System.Windows.Forms.Button();
		this.label7 = new System.Windows.Forms.Label();
		this.label8 = new System.Windows.Forms.Label();
		this.button5 = new System.Windows.Forms.Button();
		this.textBox3 = new System.Windows.Forms.TextBox();
		this.textBox4 = new System.Windows.Forms.TextBox();
		this.FBDLocal = new System.Windows.Forms.FolderBrowserDialog();
		this.GBTraffic.SuspendLayout();
		this.tabControl1.SuspendLayout();
		this.tabPage2.SuspendLayout();
		this.GBConnections.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.NWait)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.NCon)).BeginInit();
		this.TBPServer.SuspendLayout();
		this.GBSoptios.SuspendLayout();
		this.GBExported.SuspendLayout();
		this.TBPClient.SuspendLayout();
		this.GBClientConfig.SuspendLayout();
		this.GBServerConfig.SuspendLayout();
		this.SuspendLayout();
		// 
		// GBTraffic
		// 
		this.GBTraffic.Controls.Add(this.LStatus);
		this.GBTraffic.Controls.Add(this.RBRectrans);
		this.GBTraffic.Controls.Add(this.RBTrans);
		this.GBTraffic.Controls.Add(this.RBRec);
		this.GBTraffic.Location = new System.Drawing.Point(6, 6);
		this.GBTraffic.Name = "GBTraffic";
		this.GBTraffic.Size = new System.Drawing.Size(328, 87);
		this.GBTraffic.TabIndex = 3;
		this.GBTraffic.TabStop = false;
		this.GBTraffic.Text = "Traffic";
		// 
		// LStatus
		// 
		this.LStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		this.LStatus.Location = new System.Drawing.Point(139, 16);
		this.LStatus.Name = "LStatus";
		this.LStatus.Padding = new System.Windows.Forms.Padding(4);
		this.LStatus.Size = new System.Drawing.Size(176, 62);
		this.LStatus.TabIndex = 1;
		this.LStatus.Text = "Client functionality is disabled, select 'Transmit Only' or 'Receive && Transmit' to activate it.";
		this.LStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// RBRectrans
		// 
		this.RBRectrans.AutoSize = true;
		this.RBRectrans.Location = new System.Drawing.Point(6, 64);
		this.RBRectrans.Name = "RBRectrans";
		this.RBRectrans.Size = new System.Drawing.Size(117, 17);
		this.RBRectrans.TabIndex = 0;
		this.RBRectrans.Text = "Receive && Transmit";
		this.RBRectrans.UseVisualStyleBackColor = true;
		this.RBRectrans.CheckedChanged += new System.EventHandler(this.Options_Changed);
		// 
		// RBTrans
		// 
		this.RBTrans.AutoSize = true;
		this.RBTrans.Location = new System.Drawing.Point(6, 42);
		this.RBTrans.Name = "RBTrans";
		this.RBTrans.Size = new System.Drawing.Size(89, 17);
		this.RBTrans.TabIndex = 0;
		this.RBTrans.Text = "Transmit Only";
		this.RBTrans.UseVisualStyleBackColor = true;
		this.RBTrans.CheckedChanged += new System.EventHandler(this.Options_Changed);
		// 
		// RBRec
		// 
		this.RBRec.AutoSize = true;
		this.RBRec.Location = new System.Drawing.Point(6, 19);
		this.RBRec.Name = "RBRec";
		this.RBRec.Size = new System.Drawing.Size(89, 17);
		this.RBRec.TabIndex = 0;
		this.RBRec.Text = "Receive Only";
		this.RBRec.UseVisualStyleBackColor = true;
		this.RBRec.CheckedChanged += new System.EventHandler(this.Options_Changed);
		// 
		// button1
		// 
		this.button1.Location = new System.Drawing.Point(136, 242);
		this.button1.Name = "button1";
		this.button1.Size = new System.Drawing.Size(58, 23);
		this.button1.TabIndex = 4;
		this.button1.Text = "Apply";
		this.button1.UseVisualStyleBackColor = true;
		this.button1.Click += new System.EventHandler(this.button1_Click);
		// 
		// button2
		// 
		this.button2.Location = new System.Drawing.Point(293, 242);
		this.button2.Name = "button2";
		this.button2.Size = new System.Drawing.Size(58, 23);
		this.button2.TabIndex = 5;
		this.button2.Text = "Cancel";
		this.button2.UseVisualStyleBackColor = true;
		this.button2.Click += new System.EventHandler(this.button2_Click);
		// 
		// button3
		// 
		this.button3.Location = new System.Drawing.Point(220, 242);
		this.button3.Name = "button3";
		this.button3.Size = new System.Drawing.Size(56, 23);
		this.button3.TabIndex = 6;
		this.button3.Text = "OK";
		this.button3.UseVisualStyleBackColor = true;
		this.button3.Click += new System.EventHandler(this.button3_Click);
		// 
		// tabControl1
		// 
		this.tabControl1.Controls.Add(this.tabPage2);
		this.tabControl1.Controls.Add(this.TBPServer);
		this.tabControl1.Controls.Add(this.TBPClient);
		this.tabControl1.Location = new System.Drawing.Point(3, 10);
		this.tabControl1.Name = "tabControl1";
		this.tabControl1.SelectedIndex = 0;
		this.tabControl1.Size = new System.Drawing.Size(348, 226);
		this.tabControl1.TabIndex = 7;
		// 
		// tabPage2
		// 
		this.tabPage2.Controls.Add(this.GBConnections);
		this.tabPage2.Controls.Add(this.GBTraffic);
		this.tabPage2.Location = new System.Drawing.Point(4, 22);
		this.tabPage2.Name = "tabPage2";
		this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
		this.tabPage2.Size = new System.Drawing.Size(340, 200);
		this.tabPage2.TabIndex = 1;
		this.tabPage2.Text = "Security";
		this.tabPage2.UseVisualStyleBackColor = true;
		// 
		// GBConnections
		// 
		this.GBConnections.Controls.Add(this.NWait);
		this.GBConnections.Controls.Add(this.label3);
		this.GBConnections.Controls.Add(this.label2);
		this.GBConnections.Controls.Add(this.NCon);
		this.GBConnections.Controls.Add(this.label1);
		this.GBConnections.Location = new System.Drawing.Point(6, 100);
		this.GBConnections.Name = "GBConnections";
		this.GBConnections.Size = new System.Drawing.Size(328, 95);
		this.GBConnections.TabIndex = 4;
		this.GBConnections.TabStop = false;
		this.GBConnections.Text = "Connections";
		// 
		// NWait
		// 
		this.NWait.BackColor = System.Drawing.Color.White;
		this.NWait.Location = new System.Drawing.Point(162, 59);
		this.NWait.Maximum = new decimal(new int[] {20, 0, 0, 0});
		this.NWait.Minimum = new decimal(new int[] {1, 0, 0, 0});
		this.NWait.Name = "NWait";
		this.NWait.ReadOnly = true;
		this.NWait.Size = new System.Drawing.Size(40, 20);
		this.NWait.TabIndex = 5;
		this.NWait.Value = new decimal(new int[] {1, 0, 0, 0});
		this.NWait.ValueChanged += new System.EventHandler(this.Options_Changed);
		// 
		// label3
		// 
		this.label3.AutoSize = true;
		this.label3.Location = new System.Drawing.Point(212, 61);
		this.label3.Name = "label3";
		this.label3.Size = new System.Drawing.Size(50, 13);
		this.label3.TabIndex = 4;
		this.label3.Text = "seconds.";
		// 
		// label2
		// 
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(10, 61);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(119, 13);
		this.label2.TabIndex = 2;
		this.label2.Text = "Connection waiting time";
		// 
		// NCon
		// 
		this.NCon.BackColor = System.Drawing.Color.White;
		this.NCon.Location = new System.Drawing.Point(162, 26);
		this.NCon.Maximum = new decimal(new int[] {10, 0, 0, 0});
		this.NCon.Minimum = new decimal(new int[] {1, 0, 0, 0});
		this.NCon.Name = "NCon";
		this.NCon.ReadOnly = true;
		this.NCon.Size = new System.Drawing.Size(40, 20);
		this.NCon.TabIndex = 1;
		this.NCon.Value = new decimal(new int[] {1, 0, 0, 0});
		this.NCon.ValueChanged += new System.EventHandler(this.Options_Changed);
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(10, 28);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(142, 13);
		this.label1.TabIndex = 0;
		this.label1.Text = "Max. number of Connections";
		// 
		// TBPServer
		// 
		this.TBPServer.Controls.Add(this.GBSoptios);
		this.TBPServer.Controls.Add(this.GBExported);
		this.TBPServer.Location = new System.Drawing.Point(4, 22);
		this.TBPServer.Name = "TBPServer";
		this.TBPServer.Size = new System.Drawing.Size(340, 200);
		this.TBPServer.TabIndex = 2;
		this.TBPServer.Text = "Server";
		this.TBPServer.UseVisualStyleBackColor = true;
		// 
		// GBSoptios
		// 
		this.GBSoptios.Controls.Add(this.CBNpackages);
		this.GBSoptios.Controls.Add(this.CBPNeg);
		this.GBSoptios.Location = new System.Drawing.Point(6, 128);
		this.GBSoptios.Name = "GBSoptios";
		this.GBSoptios.Size = new System.Drawing.Size(328, 67);
		this.GBSoptios.TabIndex = 4;
		this.GBSoptios.TabStop = false;
		this.GBSoptios.Text = "Server Options";
		// 
		// CBNpackages
		// 
		this.CBNpackages.AutoSize = true;
		this.CBNpackages.Checked = true;
		this.CBNpackages.CheckState = System.Windows.Forms.CheckState.Checked;
		this.CBNpackages.Location = new System.Drawing.Point(9, 41);
		this.CBNpackages.Name = "CBNpackages";
		this.CBNpackages.Size = new System.Drawing.Size(240, 17);
		this.CBNpackages.TabIndex = 0;
		this.CBNpackages.Text = "Exceed max packages limit on TFTP protocol";
		this.CBNpackages.UseVisualStyleBackColor = true;
		this.CBNpackages.CheckedChanged += new System.EventHandler(this.Options_Changed);
		// 
		// CBPNeg
		// 
		this.CBPNeg.AutoSize = true;
		this.CBPNeg.Location = new System.Drawing.Point(9, 18);
		this.CBPNeg.Name = "CBPNeg";
		this.CBPNeg.Size = new System.Drawing.Size(172, 17);
		this.CBPNeg.TabIndex = 0;
		this.CBPNeg.Text = "Allow package size negotiation";
		this.CBPNeg.UseVisualStyleBackColor = true;
		this.CBPNeg.CheckedChanged += new System.EventHandler(this.Options_Changed);
		// 
		// GBExported
		// 
		this.GBExported.Controls.Add(this.EDir2);
		this.GBExported.Controls.Add(this.BBrowse2);
		this.GBExported.Controls.Add(this.label15);
		this.GBExported.Controls.Add(this.label14);
		this.GBExported.Controls.Add(this.EDir);
		this.GBExported.Controls.Add(this.BBrowse);
		this.GBExported.Location = new System.Drawing.Point(6, 6);
		this.GBExported.Name = "GBExported";
		this.GBExported.Size = new System.Drawing.Size(328, 116);
		this.GBExported.TabIndex = 3;
		this.GBExported.TabStop = false;
		this.GBExported.Text = "General Options";
		// 
		// EDir2
		// 
		this.EDir2.BackColor = System.Drawing.Color.White;
		this.EDir2.Location = new System.Drawing.Point(9, 81);
		this.EDir2.Name = "EDir2";
		this.EDir2.ReadOnly = true;
		this.EDir2.Size = new System.Drawing.Size(237, 20);
		this.EDir2.TabIndex = 4;
		// 
		// BBrowse2
		// 
		this.BBrowse2.Location = new System.Drawing.Point(252, 79);
		this.BBrowse2.Name = "BBrowse2";
		this.BBrowse2.Size = new System.Drawing.Size(62, 23);
		this.BBrowse2.TabIndex = 3;
		this.BBrowse2.Text = "Browse";
		this.BBrowse2.UseVisualStyleBackColor = true;
		this.BBrowse2.Click += new System.EventHandler(this.BBrowse2_Click);
		// 
		// label15
		// 
		this.label15.AutoSize = true;
		this.label15.Location = new System.Drawing.Point(9, 65);
		this.label15.Name = "label15";
		this.label15.Size = new System.Drawing.Size(85, 13);
		this.label15.TabIndex = 2;
		this.label15.Text = "Log Save Folder";
		// 
		// label14
		// 
		this.label14.AutoSize = true;
		this.label14.Location = new System.Drawing.Point(9, 17);
		this.label14.Name = "label14";
		this.label14.Size = new System.Drawing.Size(111, 13);
		this.label14.TabIndex = 2;
		this.label14.Text = "TFTP Exported Folder";
		// 
		// EDir
		// 
		this.EDir.BackColor = System.Drawing.Color.White;
		this.EDir.Location = new System.Drawing.Point(9, 36);
		this.EDir.Name = "EDir";
		this.EDir.ReadOnly = true;
		this.EDir.Size = new System.Drawing.Size(237, 20);
		this.EDir.TabIndex = 0;
		this.EDir.TextChanged += new System.EventHandler(this.Options_Changed);
		// 
		// BBrowse
		// 
		this.BBrowse.Location = new System.Drawing.Point(252, 34);
		this.BBrowse.Name = "BBrowse";
		this.BBrowse.Size = new System.Drawing.Size(62, 23);
		this.BBrowse.TabIndex = 1;
		this.BBrowse.Text = "Browse";
		this.BBrowse.UseVisualStyleBackColor = true;
		this.BBrowse.Click += new System.EventHandler(this.BBrowse_Click);
		// 
		// TBPClient
		// 
		this.TBPClient.Controls.Add(this.GBClientConfig);
		this.TBPClient.Controls.Add(this.GBServerConfig);
		this.TBPClient.Location = new System.Drawing.Point(4, 22);
		this.TBPClient.Name = "TBPClient";
		this.TBPClient.Size = new System.Drawing.Size(340, 200);
		this.TBPClient.TabIndex = 3;
		this.TBPClient.Text = "Client";
		this.TBPClient.UseVisualStyleBackColor = true;
		// 
		// GBClientConfig
		// 
		this.GBClientConfig.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.GBClientConfig.Controls.Add(this.label9);
		this.GBClientConfig.Controls.Add(this.TBFileName);
		this.GBClientConfig.Controls.Add(this.label10);
		this.GBClientConfig.Controls.Add(this.CBPackage);
		this.GBClientConfig.Controls.Add(this.TBLocalFolder);
		this.GBClientConfig.Controls.Add(this.label11);
		this.GBClientConfig.Controls.Add(this.BBrowseLocal);
		this.GBClientConfig.Location = new System.Drawing.Point(6, 62);
		this.GBClientConfig.Name = "GBClientConfig";
		this.GBClientConfig.Size = new System.Drawing.Size(328, 133);
		this.GBClientConfig.TabIndex = 12;
		this.GBClientConfig.TabStop = false;
		this.GBClientConfig.Text = "Client Configuration";
		// 
		// label9
		// 
		this.label9.AutoSize = true;
		this.label9.Location = new System.Drawing.Point(6, 27);
		this.label9.Name = "label9";
		this.label9.Size = new System.Drawing.Size(97, 13);
		this.label9.TabIndex = 1;
		this.label9.Text = "Remote File Name:";
		// 
		// TBFileName
		// 
		this.TBFileName.Location = new System.Drawing.Point(9, 43);
		this.TBFileName.Name = "TBFileName";
		this.TBFileName.Size = new System.Drawing.Size(157, 20);
		this.TBFileName.TabIndex = 0;
		// 
		// label10
		// 
		this.label10.AutoSize = true;
		this.label10.Location = new System.Drawing.Point(6, 79);
		this.label10.Name = "label10";
		this.label10.Size = new System.Drawing.Size(96, 13);
		this.label10.TabIndex = 2;
		this.label10.Text = "Local Save Folder:";
		// 
		// CBPackage
		// 
		this.CBPackage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.CBPackage.FormattingEnabled = true;
		this.CBPackage.Items.AddRange(new object[] {
			"512",
			"1024",
			"1428",
			"2048",
			"4096",
			"8192",
			"16384"});
		this.CBPackage.Location = new System.Drawing.Point(256, 43);
		this.CBPackage.Name = "CBPackage";
		this.CBPackage.Size = new System.Drawing.Size(59, 21);
		this.CBPackage.TabIndex = 6;
		// 
		// TBLocalFolder
		// 
		this.TBLocalFolder.BackColor = System.Drawing.Color.White;
		this.TBLocalFolder.Location = new System.Drawing.Point(9, 95);
		this.TBLocalFolder.Name = "TBLocalFolder";
		this.TBLocalFolder.ReadOnly = true;
		this.TBLocalFolder.Size = new System.Drawing.Size(243, 20);
		this.TBLocalFolder.TabIndex = 3;
		// 
		// label11
		// 
		this.label11.AutoSize = true;
		this.label11.Location = new System.Drawing.Point(176, 46);
		this.label11.Name = "label11";
		this.label11.Size = new System.Drawing.Size(76, 13);
		this.label11.TabIndex = 5;
		this.label11.Text = "Package Size:";
		// 
		// BBrowseLocal
		// 
		this.BBrowseLocal.Location = new System.Drawing.Point(258, 93);
		this.BBrowseLocal.Name = "BBrowseLocal";
		this.BBrowseLocal.Size = new System.Drawing.Size(57, 23);
		this.BBrowseLocal.TabIndex = 4;
		this.BBrowseLocal.Text = "Browse";
		this.BBrowseLocal.UseVisualStyleBackColor = true;
		this.BBrowseLocal.Click += new System.EventHandler(this.BBrowseLocal_Click);
		// 
		// GBServerConfig
		// 
		this.GBServerConfig.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.GBServerConfig.Controls.Add(this.label12);
		this.GBServerConfig.Controls.Add(this.TBIP);
		this.GBServerConfig.Controls.Add(this.TBPort);
		this.GBServerConfig.Location = new System.Drawing.Point(6, 6);
		this.GBServerConfig.Name = "GBServerConfig";
		this.GBServerConfig.Size = new System.Drawing.Size(328, 50);
		this.GBServerConfig.TabIndex = 11;
		this.GBServerConfig.TabStop = false;
		this.GBServerConfig.Text = "Remote Server Configuration";
		// 
		// label12
		// 
		this.label12.AutoSize = true;
		this.label12.Location = new System.Drawing.Point(5, 22);
		this.label12.Name = "label12";
		this.label12.Size = new System.Drawing.Size(94, 13);
		this.label12.TabIndex = 8;
		this.label12.Text = "Remote Server IP:";
		// 
		// TBIP
		// 
		this.TBIP.Location = new System.Drawing.Point(105, 19);
		this.TBIP.Name = "TBIP";
		this.TBIP.Size = new System.Drawing.Size(136, 20);
		this.TBIP.TabIndex = 0;
		this.TBIP.Text = "0.0.0.0";
		// 
		// TBPort
		// 
		this.TBPort.Location = new System.Drawing.Point(257, 19);
		this.TBPort.Name = "TBPort";
		this.TBPort.Size = new System.Drawing.Size(58, 20);
		this.TBPort.TabIndex = 0;
		this.TBPort.Text = "69";
		this.TBPort.Visible = false;
		// 
		// BDefault
		// 
		this.BDefault.Location = new System.Drawing.Point(7, 242);
		this.BDefault.Name = "BDefault";
		this.BDefault.Size = new System.Drawing.Size(60, 23);
		this.BDefault.TabIndex = 8;
		this.BDefault.Text = "Default";
		this.BDefault.UseVisualStyleBackColor = true;
		this.BDefault.Click += new System.EventHandler(this.BDefault_Click);
		// 
		// label4
		// 
		this.label4.AutoSize = true;
		this.label4.Location = new System.Drawing.Point(6, 19);
		this.label4.Name = "label4";
		this.label4.Size = new System.Drawing.Size(97, 13);
		this.label4.TabIndex = 1;
		this.label4.Text = "Remote File Name:";
		// 
		// textBox1
		// 
		this.textBox1.Location = new System.Drawing.Point(9, 35);
		this.textBox1.Name = "textBox1";
		this.textBox1.Size = new System.Drawing.Size(168, 20);
		this.textBox1.TabIndex = 0;
		// 
		// label5
		// 
		this.label5.AutoSize = true;
		this.label5.Location = new System.Drawing.Point(6, 62);
		this.label5.Name = "label5";
		this.label5.Size = new System.Drawing.Size(96, 13);
		this.label5.TabIndex = 2;
		this.label5.Text = "Local Save Folder:";
		// 
		// comboBox1
		// 
		this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBox1.FormattingEnabled = true;
		this.comboBox1.Items.AddRange(new object[] {
			"512",
			"1024",
			"1432",
			"2048",
			"1096",
			"8192",
			"16384"});
		this.comboBox1.Location = new System.Drawing.Point(265, 32);
		this.comboBox1.Name = "comboBox1";
		this.comboBox1.Size = new System.Drawing.Size(72, 21);
		this.comboBox1.TabIndex = 6;
		// 
		// textBox2
		// 
		this.textBox2.BackColor = System.Drawing.Color.White;
		this.textBox2.Location = new System.Drawing.Point(9, 78);
		this.textBox2.Name = "textBox2";
		this.textBox2.ReadOnly = true;
		this.textBox2.Size = new System.Drawing.Size(247, 20);
		this.textBox2.TabIndex = 3;
		// 
		// label6
		// 
		this.label6.AutoSize = true;
		this.label6.Location = new System.Drawing.Point(183, 35);
		this.label6.Name = "label6";
		this.label6.Size = new System.Drawing.Size(76, 13);
		this.label6.TabIndex = 5;
		this.label6.Text = "Package Size:";
		// 
		// button4
		// 
		this.button4.Location = new System.Drawing.Point(262, 76);
		this.button4.Name = "button4";
		this.button4.Size = new System.Drawing.Size(75, 23);
		this.button4.TabIndex = 4;
		this.button4.Text = "Browse";
		this.button4.UseVisualStyleBackColor = true;
		// 
		// label7
		// 
		this.label7.AutoSize = true;
		this.label7.Location = new System.Drawing.Point(6, 16);
		this.label7.Name = "label7";
		this.label7.Size = new System.Drawing.Size(101, 13);
		this.label7.TabIndex = 8;
		this.label7.Text = "Remote IP Address:";
		// 
		// label8
		// 
		this.label8.AutoSize = true;
		this.label8.Location = new System.Drawing.Point(169, 16);
		this.label8.Name = "label8";
		this.label8.Size = new System.Drawing.Size(29, 13);
		this.label8.TabIndex = 8;
		this.label8.Text = "Port:";
		// 
		// button5
		// 
		this.button5.Location = new System.Drawing.Point(262, 30);
		this.button5.Name = "button5";
		this.button5.Size = new System.Drawing.Size(75, 23);
		this.button5.TabIndex = 7;
		this.button5.Text = "Get File";
		this.button5.UseVisualStyleBackColor = true;
		// 
		// textBox3
		// 
		this.textBox3.Location = new System.Drawing.Point(9, 32);
		this.textBox3.Name = "textBox3";
		this.textBox3.Size = new System.Drawing.Size(136, 20);
		this.textBox3.TabIndex = 0;
		this.textBox3.Text = "0.0.0.0";
		// 
		// textBox4
		// 
		this.textBox4.Location = new System.Drawing.Point(172, 32);
		this.textBox4.Name = "textBox4";
		this.textBox4.Size = new System.Drawing.Size(58, 20);
		this.textBox4.TabIndex = 0;
		this.textBox4.Text = "69";
		// 
		// TFTPOptions
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(356, 273);
		this.Controls.Add(this.BDefault);
		this.Controls.Add(this.tabControl1);
		this.Controls.Add(this.button3);
		this.Controls.Add(this.button2);
		this.Controls.Add(this.button1);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "TFTPOptions";
		this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "TFTP Server Settings";
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TFTPOptions_FormClosing);
		this.GBTraffic.ResumeLayout(false);
		this.GBTraffic.PerformLayout();
		this.tabControl1.ResumeLayout(false);
		this.tabPage2.ResumeLayout(false);
		this.GBConnections.ResumeLayout(false);
		this.GBConnections.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.NWait)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.NCon)).EndInit();
		this.TBPServer.ResumeLayout(false);
		this.GBSoptios.ResumeLayout(false);
		this.GBSoptios.PerformLayout();
		this.GBExported.ResumeLayout(false);
		this.GBExported.PerformLayout();
		this.TBPClient.ResumeLayout(false);
		this.GBClientConfig.ResumeLayout(false);
		this.GBClientConfig.PerformLayout();
		this.GBServerConfig.ResumeLayout(false);
		this.GBServerConfig.PerformLayout();
		this.ResumeLayout(false);
	}
	
	public TFTPOptions(TFTPWindow twin)
	{
		InitializeComponent();
		
		twindow = twin;
		
		configoptions();
		// Loading values into the controls fires Options_Changed, which sets changed to true, so
		// the flag is cleared here; otherwise an untouched dialog would ask to save on close.
		changed = false;
		

	}
	
	void button1_Click(object sender, System.EventArgs e)
	{
				// Apply leaves the dialog open whether or not validation passes.
				appchanges();
	}
	
	void button2_Click(object sender, System.EventArgs e)
	{
		if(changed)
		{
			switch(MessageBox.Show("Do you want to save the changes?","Unsaved changes",MessageBoxButtons.YesNo,MessageBoxIcon.Question))
			{
				// Closes only if validation passed; otherwise the error box has been shown and the
				// dialog stays open.
				case DialogResult.Yes: if(appchanges())
										{
											this.Close();
										}
									   break;
									   
				// Clearing changed before Close stops TFTPOptions_FormClosing from asking the same
				// question a second time.
				case DialogResult.No: changed = false;
									  this.Close();
									  break;
			}
			
			
		}
		else
		{
			this.Close();
		}
	}
	
	void button3_Click(object sender, System.EventArgs e)
	{
		// Because a successful save clears changed, the close that follows does not prompt again.
		if(appchanges())
		this.Close();
	}
	
	/// <summary>
	/// Returns false only when all_is_ok rejects a folder. With the server running and changes
	/// pending, the user must confirm a restart; declining leaves the file unsaved and changed
	/// still set, yet the method returns true.
	/// </summary>
	public bool appchanges()
	{
			if(all_is_ok())
			{
				if(!twindow.sclosed) // Si el server esta corriendo
				{
					if(changed)// Si ocurrieron cambios
					{
						if(MessageBox.Show("Applying changes will restart the TFTP Server. Continue?","TFTP Settings",MessageBoxButtons.YesNo,MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
						{
							
							 // The server is marked closed and the toolbar button reset to its
							 // Start state before stopping, and save_changes runs before
							 // Open_close_server, so the restart happens after the new file is
							 // written, with a 100 ms pause in between.
							 twindow.sclosed = true; 
							 twindow.closeserver();
							 twindow.BOpens.Checked = false;
							 twindow.BOpens.Image = CommandBar.Play; 
							 twindow.BOpens.ToolTipText = "Start TFTP Server";
							 save_changes();
							 Thread.Sleep(100);
							 twindow.Open_close_server();
							 
							 // sclosed is read again because reopening may not succeed; Get File
							 // is enabled for receive only and for both modes, disabled for
							 // transmit only.
							 if(!twindow.sclosed)
							 {
							 	if(RBRec.Checked)
								{
									twindow.BGetFile.Enabled = true;
								}
	                            else if(RBTrans.Checked)
								{
									twindow.BGetFile.Enabled = false;
								}
								else
								{
									twindow.BGetFile.Enabled = true;
								}
							 }
							
						}

					}
					else	// Si no ocurrieron cambios
					{
						save_changes();
					}
					
				}
				else // si no esta corriendo
				{
					save_changes();
				}
				
				return true;
			}
			

			
			return false;

	}
	
	
	/// <summary>
	/// Copies the control values into the public fields and rewrites the whole config file. Apply
	/// and OK are disabled while it writes.
	/// </summary>
	public void save_changes()
	{
			button1.Enabled = false;
			button3.Enabled = false;
			
			max_conex = (int)NCon.Value;
			tftp_path = EDir.Text;
			retries = (int)NWait.Value;
			
			if(RBRec.Checked)
			{
				rectrans = 1;
			}
	        else if(RBRectrans.Checked)
			{
				rectrans = 3;
			}
			else if(RBTrans.Checked)
			{
				rectrans = 2;
			}
			
			// The path is a plain concatenation, so confdir must already end with its separator; a
			// null encoding makes XmlTextWriter write UTF-8.
			XmlTextWriter writer = new XmlTextWriter(twindow.confdir + twindow.configname,null);
			writer.Formatting = Formatting.Indented;
			
			writer.WriteStartDocument();
			writer.WriteStartElement("TFTP_Config");
			writer.WriteStartElement("General");
			writer.WriteStartElement("LogDir");
			writer.WriteString(EDir2.Text);
			writer.WriteEndElement();
			writer.WriteStartElement("TFTPDir");
			// Folder paths get a trailing backslash, e.g. C:\tftp is written as C:\tftp\, while a
			// drive root such as C:\ is written unchanged.
			if(!EDir.Text.EndsWith("\\"))
			writer.WriteString(EDir.Text+"\\");
			else writer.WriteString(EDir.Text);
			writer.WriteEndElement();
			writer.WriteStartElement("pnegotiation");
			if(CBPNeg.Checked)
			writer.WriteString("Yes");
			else
			writer.WriteString("No");
			writer.WriteEndElement();
			writer.WriteStartElement("maxconex");
			writer.WriteString(NCon.Value.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("WaitT");
			writer.WriteString(NWait.Value.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("Rectrans");
			// Any selection other than receive only or transmit only is written as 3.
			if(RBRec.Checked)
				writer.WriteString("1");
				else if(RBTrans.Checked)
					writer.WriteString("2");
					else writer.WriteString("3");
			writer.WriteEndElement();
			writer.WriteStartElement("ServerIP");
			writer.WriteString(TBIP.Text);
			writer.WriteEndElement();
			writer.WriteStartElement("ServerPort");
			writer.WriteString(TBPort.Text);
			writer.WriteEndElement();
			writer.WriteStartElement("LocalFileFolder");
			if(!TBLocalFolder.Text.EndsWith("\\"))
			writer.WriteString(TBLocalFolder.Text+"\\");
			else writer.WriteString(TBLocalFolder.Text);
			writer.WriteEndElement();
			writer.WriteStartElement("RemoteFile");
			writer.WriteString(TBFileName.Text);
			writer.WriteEndElement();
			
			writer.WriteStartElement("PackageSize");
			// Stores the list text, e.g. 1024, which configoptions later matches by exact string.
			writer.WriteString(CBPackage.SelectedItem.ToString());
			writer.WriteEndElement();
			
			writer.WriteStartElement("ExceedLimit");
			if(CBNpackages.Checked)
			writer.WriteString("Yes");
			else
			writer.WriteString("No");
			writer.WriteEndElement();
			
			// These two calls close General and then TFTP_Config.
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
			
			// Reached only after the file is closed, so an exception while writing leaves changed
			// set.
			changed = false;
			
			button1.Enabled = true;
			button3.Enabled = true;
	}
	
	/// <summary>
	/// Any exception in the outer block falls to reset_conf; examples are a non-numeric value, a
	/// number outside a NumericUpDown range, or a PackageSize that is not in the list. A Rectrans
	/// value other than 1, 2 or 3 leaves the radio buttons and rectrans as they were.
	/// </summary>
	public void configoptions()
	{
		try
		{
			switch(Convert.ToInt32(twindow.get_element("Rectrans") ))
			{
				case 1: RBRec.Checked = true;
						RBTrans.Checked = false;
						RBRectrans.Checked = false;
						break;
						
				case 2: RBRec.Checked = false;
						RBTrans.Checked = true;
						RBRectrans.Checked = false;
						break;
						
				case 3: RBRec.Checked = false;
						RBTrans.Checked = false;
						RBRectrans.Checked = true;
						break;
			}
			
			if(RBRec.Checked)
			{
				rectrans = 1;
			}
	        else if(RBRectrans.Checked)
			{
				rectrans = 3;
			}
			else if(RBTrans.Checked)
			{
				rectrans = 2;
			}
			
						
			if(twindow.get_element("pnegotiation").Equals("Yes"))
			CBPNeg.Checked = true;
			else
			CBPNeg.Checked = false;
			
			EDir.Text = twindow.get_element("TFTPDir");
			EDir2.Text = twindow.get_element("LogDir");
			NWait.Value = Convert.ToInt32(twindow.get_element("WaitT"));
			NCon.Value = Convert.ToInt32(twindow.get_element("maxconex"));
			
			
			max_conex = (int)NCon.Value;
			tftp_path = EDir.Text;
			retries = (int)NWait.Value;
			
			TBIP.Text = twindow.get_element("ServerIP");
			TBPort.Text = twindow.get_element("ServerPort");
			TBLocalFolder.Text = twindow.get_element("LocalFileFolder");
			TBFileName.Text = twindow.get_element("RemoteFile");
			// Matching is by exact text: a stored 2048 selects the fourth entry, while 1432 is not
			// listed, IndexOf gives -1, Items[-1] throws and the whole config is reset.
			CBPackage.SelectedItem = CBPackage.Items[CBPackage.Items.IndexOf(twindow.get_element("PackageSize"))];
			
			// Has its own try block, so a missing or unreadable ExceedLimit entry keeps the
			// checkbox's current state instead of resetting the file.
			try
			{
			if(twindow.get_element("ExceedLimit").Equals("Yes"))
				CBNpackages.Checked = true;
				else
				CBNpackages.Checked = false;
			}
			catch{}
		}
		catch
		{
			reset_conf();
		}

	}
	
	/// <summary>
	/// Deletes the config file if present, has the main window run config(), then refills the
	/// controls from what get_element returns afterwards.
	/// </summary>
	public void reset_conf()
	{
		if(File.Exists(twindow.confdir + twindow.configname))
		File.Delete(twindow.confdir + twindow.configname);
		
		twindow.config();
		
		configoptions();
	}
	
	/// <summary>
	/// Shared handler for the traffic, connection, server option and exported folder controls, so
	/// an edit of one of them marks the dialog as changed. Receive mode is the client, transmit
	/// mode the server.
	/// </summary>
	void Options_Changed(object sender, System.EventArgs e)
	{
		
		// Receive only enables the remote server and client groups, and both modes enable every
		// group. The else branch covers transmit only and the case where no button is checked.
		// Switching radio buttons raises CheckedChanged on the button losing the check and on the
		// one gaining it, so this runs twice with the same final result.
		if(RBRec.Checked)
		{
			GBServerConfig.Enabled = true;
			GBClientConfig.Enabled = true;
			GBExported.Enabled = false;
			GBSoptios.Enabled = false;
			LStatus.Text = "Server functionality is disabled, select 'Transmit Only' or 'Receive && Transmit' to activate it.";
		}
        else if(RBRectrans.Checked)
		{
			GBServerConfig.Enabled = true;
			GBClientConfig.Enabled = true;
			GBExported.Enabled = true;
			GBSoptios.Enabled = true;
			LStatus.Text = "Both Client and Server functionality activated.";
		}
		else
		{
			GBServerConfig.Enabled = false;
			GBClientConfig.Enabled = false;
			GBExported.Enabled = true;
			GBSoptios.Enabled = true;
			LStatus.Text  = "Client functionality is disabled, select 'Receive Only' or 'Receive && Transmit' to activate it.";
		}
			
			 	 
		changed = true;
		
		

	}
	
	void TFTPOptions_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
	{
		// Raised for every close, including those started by Cancel and OK. If the user answers
		// No, the form closes unsaved; a failed appchanges cancels the close.
		if(changed)
		{
			if(MessageBox.Show("Do you want to save the changes?","Unsaved changes",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes)
				if(appchanges())
				{
					e.Cancel = false;
				}
				else
					e.Cancel = true;
		}
	}
	
	/// <summary>
	/// The dialog result is not checked, so a cancelled dialog still applies any SelectedPath left
	/// from an earlier pick. A backslash is then appended, e.g. D:\logs becomes D:\logs\.
	/// </summary>
	void BBrowse2_Click(object sender, System.EventArgs e)
	{
		folderBrowserDialog2.ShowDialog();
		
		 if(folderBrowserDialog2.SelectedPath != "")
		 	EDir2.Text =  folderBrowserDialog2.SelectedPath; 
		 
		 
		 if(!EDir2.Text.Equals("") && !EDir2.Text.EndsWith("\\"))
			EDir2.Text = EDir2.Text.Insert(EDir2.Text.Length,"\\");
	}
	
	/// <summary>
	/// Same steps for the exported folder; setting EDir.Text raises TextChanged, which marks the
	/// dialog changed.
	/// </summary>
	void BBrowse_Click(object sender, System.EventArgs e)
	{
		folderBrowserDialog1.ShowDialog();
		
		 if(folderBrowserDialog1.SelectedPath != "")
		 	EDir.Text =  folderBrowserDialog1.SelectedPath; 
		 
		 
		 if(!EDir.Text.Equals("") && !EDir.Text.EndsWith("\\"))
			EDir.Text = EDir.Text.Insert(EDir.Text.Length,"\\");
	}
	
	/// <summary>
	/// Checks the log folder and then the exported folder, stopping at the first failure and
	/// showing only its message. A path must contain :\ and already exist, so C:\logs\ can pass
	/// while a UNC path like \\host\share fails.
	/// </summary>
	public bool all_is_ok()
	{
		bool valid = true;
		string errormsg = "";
		
		if(EDir2.Text.Equals(""))
			{
				valid = false;
				errormsg = "You must specify the Log Save directory.";
				
			}
		else
			if(!EDir2.Text.Contains(":\\"))
			{
				valid = false;
				errormsg = "Log Save directory is not valid.";
			}
		else
			if(!Directory.Exists(EDir2.Text))
			{
				valid = false;
				errormsg = "Log Save directory doesn't exist.";
			}
		else
			if(EDir.Text.Equals(""))
			{
				valid = false;
				errormsg = "You must specify the TFTP Exported directory.";
				
			}
		else
			if(!EDir.Text.Contains(":\\"))
			{
				valid = false;
				errormsg = "TFTP Exported directory is not valid.";
			}
		else
			if(!Directory.Exists(EDir.Text))
			{
				valid = false;
				errormsg = "TFTP Exported directory doesn't exist.";
			}

			
		if(!valid)
		{
			MessageBox.Show(errormsg,"Configuration Error",MessageBoxButtons.OK,MessageBoxIcon.Hand);
		}
		
		return valid;
	}
	
	/// <summary>
	/// Only fills the controls and writes nothing until Apply or OK. Each value change fires
	/// Options_Changed, so changed becomes true, and checking RBTrans unchecks the other two
	/// buttons in the group.
	/// </summary>
	void BDefault_Click(object sender, System.EventArgs e)
	{
		EDir2.Text = "C:\\";
		EDir.Text = "C:\\";
		CBPNeg.Checked = false;
		CBNpackages.Checked = true;
		RBTrans.Checked = true;
		NCon.Value = 5;
		NWait.Value = 10;
	}
	
	/// <summary>
	/// Picks the client's local save folder using the same SelectedPath and trailing-backslash
	/// steps as the other browse buttons.
	/// </summary>
	void BBrowseLocal_Click(object sender, System.EventArgs e)
	{
		FBDLocal.ShowDialog();
		
		 if(FBDLocal.SelectedPath != "")
		 	TBLocalFolder.Text =  FBDLocal.SelectedPath; 
		 
		 
		 if(!TBLocalFolder.Text.Equals("") && !TBLocalFolder.Text.EndsWith("\\"))
			TBLocalFolder.Text = TBLocalFolder.Text.Insert(TBLocalFolder.Text.Length,"\\");
	}
}
}
