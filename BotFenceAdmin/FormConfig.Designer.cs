namespace BotFenceAdmin {
    using System;


    partial class FormConfig {

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button btnOK;

        private System.Windows.Forms.Button btnCancel;

        private System.Windows.Forms.HelpProvider helpProvider1;

        private System.Windows.Forms.ErrorProvider errorProvider1;

        private System.Windows.Forms.ToolTip toolTip1;

        private System.Windows.Forms.Button btnHelp;

        private System.Windows.Forms.Button btnEnterLicense;

        private System.Windows.Forms.Label licensestate;

        private System.Windows.Forms.GroupBox groupBox2;

        private System.Windows.Forms.Label label34;

        private System.Windows.Forms.TextBox tbLogfileAgelimit;

        private System.Windows.Forms.CheckBox cbLogfileDeleteOld;

        private System.Windows.Forms.RadioButton rbLogfile2;

        private System.Windows.Forms.Label label2;

        private System.Windows.Forms.TextBox tbLogfileSize;

        private System.Windows.Forms.RadioButton rbLogfile1;

        private System.Windows.Forms.GroupBox groupBox4;

        private System.Windows.Forms.Label label6;

        private System.Windows.Forms.TextBox tbUnblockAfter;

        private System.Windows.Forms.Label label5;

        private System.Windows.Forms.Label label4;

        private System.Windows.Forms.TextBox tbAttackTrigger;

        private System.Windows.Forms.Label label3;

        private System.Windows.Forms.GroupBox groupBox5;

        private System.Windows.Forms.Button btnFilezillaFilename;

        private System.Windows.Forms.TextBox tbFilezillaFilename;

        private System.Windows.Forms.CheckBox cbMonitorFilezilla;

        private System.Windows.Forms.TabControl tcConfigpages;

        private System.Windows.Forms.TabPage tpBlocking;

        private System.Windows.Forms.Label label13;

        private System.Windows.Forms.CheckBox cbMonitorExchange;

        private System.Windows.Forms.CheckBox cbMonitorSQLserver;

        private System.Windows.Forms.CheckBox cbMonitorWindowsLogin;

        private System.Windows.Forms.Label label7;

        private System.Windows.Forms.TextBox tbAttackTrigger24h;

        private System.Windows.Forms.Label label8;

        private System.Windows.Forms.TabPage tpNotifications;

        private System.Windows.Forms.CheckBox cbEmailWeekly;

        private System.Windows.Forms.Label label1;

        private System.Windows.Forms.TextBox tbAdminEmail;

        private System.Windows.Forms.CheckBox cbEmailDaily;

        private System.Windows.Forms.CheckBox cbEmailEach;

        private System.Windows.Forms.Label label14;

        private System.Windows.Forms.TabPage tpExceptions;

        private System.Windows.Forms.Label label22;

        private System.Windows.Forms.TabPage tpLicense;

        private System.Windows.Forms.TextBox tbNotifyExpire;

        private System.Windows.Forms.CheckBox cbNotifyExpire;

        private System.Windows.Forms.Label label25;

        private System.Windows.Forms.TabPage tpAdvanced;

        private System.Windows.Forms.Label label29;

        private System.Windows.Forms.GroupBox groupBox3;

        private System.Windows.Forms.Button btnEditIPrange;

        private System.Windows.Forms.Button btnRemoveIPrange;

        private System.Windows.Forms.Button btnAddIPrange;

        private System.Windows.Forms.ListBox lbIPranges;

        private System.Windows.Forms.GroupBox groupBox1;

        private System.Windows.Forms.Button btnAddNBaccount;

        private System.Windows.Forms.Button btnDeleteNBaccount;

        private System.Windows.Forms.ListBox lbNonblockUsers;

        private System.Windows.Forms.Button btnEditNBaccount;

        private System.Windows.Forms.CheckBox cbMonitorFTP;

        private System.Windows.Forms.Label label9;

        private System.Windows.Forms.TextBox tbUnblockAfterRepeats;

        private System.Windows.Forms.Label label10;

        private System.Windows.Forms.Button btnFTPfolder;

        private System.Windows.Forms.TextBox tbFTPfolder;

        private System.Windows.Forms.Label label11;

        private System.Windows.Forms.TextBox tbBotnetTrigger24h;

        private System.Windows.Forms.Label label12;

        private System.Windows.Forms.Label label15;

        private System.Windows.Forms.TextBox tbBotnetTrigger;

        private System.Windows.Forms.Label label16;

        private System.Windows.Forms.Button btnExchangeLogPath;

        private System.Windows.Forms.TextBox tbExchangeLogPath;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {

            if (disposing && (components != null)) {

                components.Dispose();

            }

            base.Dispose(disposing);

        }

        #region Windows Form Designer generated code


        /// <summary>

        /// Required method for Designer support - do not modify

        /// the contents of this method with the code editor.

        /// </summary>

        private void InitializeComponent() {

            this.components = new System.ComponentModel.Container();

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormConfig));

            this.btnOK = new System.Windows.Forms.Button();

            this.btnCancel = new System.Windows.Forms.Button();

            this.helpProvider1 = new System.Windows.Forms.HelpProvider();

            this.btnHelp = new System.Windows.Forms.Button();

            this.licensestate = new System.Windows.Forms.Label();

            this.btnEnterLicense = new System.Windows.Forms.Button();

            this.groupBox2 = new System.Windows.Forms.GroupBox();

            this.label34 = new System.Windows.Forms.Label();

            this.tbLogfileAgelimit = new System.Windows.Forms.TextBox();

            this.cbLogfileDeleteOld = new System.Windows.Forms.CheckBox();

            this.rbLogfile2 = new System.Windows.Forms.RadioButton();

            this.label2 = new System.Windows.Forms.Label();

            this.tbLogfileSize = new System.Windows.Forms.TextBox();

            this.rbLogfile1 = new System.Windows.Forms.RadioButton();

            this.label6 = new System.Windows.Forms.Label();

            this.tcConfigpages = new System.Windows.Forms.TabControl();

            this.tpBlocking = new System.Windows.Forms.TabPage();

            this.label13 = new System.Windows.Forms.Label();

            this.groupBox5 = new System.Windows.Forms.GroupBox();

            this.btnExchangeLogPath = new System.Windows.Forms.Button();

            this.tbExchangeLogPath = new System.Windows.Forms.TextBox();

            this.btnFTPfolder = new System.Windows.Forms.Button();

            this.tbFTPfolder = new System.Windows.Forms.TextBox();

            this.cbMonitorFTP = new System.Windows.Forms.CheckBox();

            this.cbMonitorExchange = new System.Windows.Forms.CheckBox();

            this.cbMonitorSQLserver = new System.Windows.Forms.CheckBox();

            this.cbMonitorWindowsLogin = new System.Windows.Forms.CheckBox();

            this.btnFilezillaFilename = new System.Windows.Forms.Button();

            this.tbFilezillaFilename = new System.Windows.Forms.TextBox();

            this.cbMonitorFilezilla = new System.Windows.Forms.CheckBox();

            this.groupBox4 = new System.Windows.Forms.GroupBox();

            this.label11 = new System.Windows.Forms.Label();

            this.tbBotnetTrigger24h = new System.Windows.Forms.TextBox();

            this.label12 = new System.Windows.Forms.Label();

            this.label15 = new System.Windows.Forms.Label();

            this.tbBotnetTrigger = new System.Windows.Forms.TextBox();

            this.label16 = new System.Windows.Forms.Label();

            this.label9 = new System.Windows.Forms.Label();

            this.tbUnblockAfterRepeats = new System.Windows.Forms.TextBox();

            this.label10 = new System.Windows.Forms.Label();

            this.label7 = new System.Windows.Forms.Label();

            this.tbAttackTrigger24h = new System.Windows.Forms.TextBox();

            this.label8 = new System.Windows.Forms.Label();

            this.tbUnblockAfter = new System.Windows.Forms.TextBox();

            this.label5 = new System.Windows.Forms.Label();

            this.label4 = new System.Windows.Forms.Label();

            this.tbAttackTrigger = new System.Windows.Forms.TextBox();

            this.label3 = new System.Windows.Forms.Label();

            this.tpNotifications = new System.Windows.Forms.TabPage();

            this.cbEmailWeekly = new System.Windows.Forms.CheckBox();

            this.label1 = new System.Windows.Forms.Label();

            this.tbAdminEmail = new System.Windows.Forms.TextBox();

            this.cbEmailDaily = new System.Windows.Forms.CheckBox();

            this.cbEmailEach = new System.Windows.Forms.CheckBox();

            this.label14 = new System.Windows.Forms.Label();

            this.tpExceptions = new System.Windows.Forms.TabPage();

            this.groupBox3 = new System.Windows.Forms.GroupBox();

            this.btnEditIPrange = new System.Windows.Forms.Button();

            this.btnRemoveIPrange = new System.Windows.Forms.Button();

            this.btnAddIPrange = new System.Windows.Forms.Button();

            this.lbIPranges = new System.Windows.Forms.ListBox();

            this.groupBox1 = new System.Windows.Forms.GroupBox();

            this.btnAddNBaccount = new System.Windows.Forms.Button();

            this.btnDeleteNBaccount = new System.Windows.Forms.Button();

            this.lbNonblockUsers = new System.Windows.Forms.ListBox();

            this.btnEditNBaccount = new System.Windows.Forms.Button();

            this.label22 = new System.Windows.Forms.Label();

            this.tpLicense = new System.Windows.Forms.TabPage();

            this.tbNotifyExpire = new System.Windows.Forms.TextBox();

            this.cbNotifyExpire = new System.Windows.Forms.CheckBox();

            this.label25 = new System.Windows.Forms.Label();

            this.tpAdvanced = new System.Windows.Forms.TabPage();

            this.label29 = new System.Windows.Forms.Label();

            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);

            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);

            this.groupBox2.SuspendLayout();

            this.tcConfigpages.SuspendLayout();

            this.tpBlocking.SuspendLayout();

            this.groupBox5.SuspendLayout();

            this.groupBox4.SuspendLayout();

            this.tpNotifications.SuspendLayout();

            this.tpExceptions.SuspendLayout();

            this.groupBox3.SuspendLayout();

            this.groupBox1.SuspendLayout();

            this.tpLicense.SuspendLayout();

            this.tpAdvanced.SuspendLayout();

            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();

            this.SuspendLayout();

            // 

            // btnOK

            // 

            this.helpProvider1.SetHelpString(this.btnOK, resources.GetString("btnOK.HelpString"));

            resources.ApplyResources(this.btnOK, "btnOK");

            this.btnOK.Name = "btnOK";

            this.helpProvider1.SetShowHelp(this.btnOK, ((bool)(resources.GetObject("btnOK.ShowHelp"))));

            this.toolTip1.SetToolTip(this.btnOK, resources.GetString("btnOK.ToolTip"));

            this.btnOK.UseVisualStyleBackColor = true;

            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);

            // 

            // btnCancel

            // 

            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;

            this.helpProvider1.SetHelpString(this.btnCancel, resources.GetString("btnCancel.HelpString"));

            resources.ApplyResources(this.btnCancel, "btnCancel");

            this.btnCancel.Name = "btnCancel";

            this.helpProvider1.SetShowHelp(this.btnCancel, ((bool)(resources.GetObject("btnCancel.ShowHelp"))));

            this.toolTip1.SetToolTip(this.btnCancel, resources.GetString("btnCancel.ToolTip"));

            this.btnCancel.UseVisualStyleBackColor = true;

            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);

            // 

            // helpProvider1

            // 

            resources.ApplyResources(this.helpProvider1, "helpProvider1");

            // 

            // btnHelp

            // 

            resources.ApplyResources(this.btnHelp, "btnHelp");

            this.btnHelp.Name = "btnHelp";

            this.helpProvider1.SetShowHelp(this.btnHelp, ((bool)(resources.GetObject("btnHelp.ShowHelp"))));

            this.btnHelp.UseVisualStyleBackColor = true;

            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);

            // 

            // licensestate

            // 

            resources.ApplyResources(this.licensestate, "licensestate");

            this.licensestate.Name = "licensestate";

            this.helpProvider1.SetShowHelp(this.licensestate, ((bool)(resources.GetObject("licensestate.ShowHelp"))));

            // 

            // btnEnterLicense

            // 

            this.helpProvider1.SetHelpString(this.btnEnterLicense, resources.GetString("btnEnterLicense.HelpString"));

            resources.ApplyResources(this.btnEnterLicense, "btnEnterLicense");

            this.btnEnterLicense.Name = "btnEnterLicense";

            this.helpProvider1.SetShowHelp(this.btnEnterLicense, ((bool)(resources.GetObject("btnEnterLicense.ShowHelp"))));

            this.toolTip1.SetToolTip(this.btnEnterLicense, resources.GetString("btnEnterLicense.ToolTip"));

            this.btnEnterLicense.UseVisualStyleBackColor = true;

            this.btnEnterLicense.Click += new System.EventHandler(this.btnEnterLicense_Click);

            // 

            // groupBox2

            // 

            this.groupBox2.Controls.Add(this.label34);

            this.groupBox2.Controls.Add(this.tbLogfileAgelimit);

            this.groupBox2.Controls.Add(this.cbLogfileDeleteOld);

            this.groupBox2.Controls.Add(this.rbLogfile2);

            this.groupBox2.Controls.Add(this.label2);

            this.groupBox2.Controls.Add(this.tbLogfileSize);

            this.groupBox2.Controls.Add(this.rbLogfile1);

            resources.ApplyResources(this.groupBox2, "groupBox2");

            this.groupBox2.Name = "groupBox2";

            this.helpProvider1.SetShowHelp(this.groupBox2, ((bool)(resources.GetObject("groupBox2.ShowHelp"))));

            this.groupBox2.TabStop = false;

            // 

            // label34

            // 

            resources.ApplyResources(this.label34, "label34");

            this.label34.Name = "label34";

            this.helpProvider1.SetShowHelp(this.label34, ((bool)(resources.GetObject("label34.ShowHelp"))));

            // 

            // tbLogfileAgelimit

            // 

            resources.ApplyResources(this.tbLogfileAgelimit, "tbLogfileAgelimit");

            this.tbLogfileAgelimit.Name = "tbLogfileAgelimit";

            this.helpProvider1.SetShowHelp(this.tbLogfileAgelimit, ((bool)(resources.GetObject("tbLogfileAgelimit.ShowHelp"))));

            this.toolTip1.SetToolTip(this.tbLogfileAgelimit, resources.GetString("tbLogfileAgelimit.ToolTip"));

            // 

            // cbLogfileDeleteOld

            // 

            resources.ApplyResources(this.cbLogfileDeleteOld, "cbLogfileDeleteOld");

            this.cbLogfileDeleteOld.Name = "cbLogfileDeleteOld";

            this.helpProvider1.SetShowHelp(this.cbLogfileDeleteOld, ((bool)(resources.GetObject("cbLogfileDeleteOld.ShowHelp"))));

            this.toolTip1.SetToolTip(this.cbLogfileDeleteOld, resources.GetString("cbLogfileDeleteOld.ToolTip"));

            this.cbLogfileDeleteOld.UseVisualStyleBackColor = true;

            // 

            // rbLogfile2

            // 

            resources.ApplyResources(this.rbLogfile2, "rbLogfile2");

            this.rbLogfile2.Name = "rbLogfile2";

            this.helpProvider1.SetShowHelp(this.rbLogfile2, ((bool)(resources.GetObject("rbLogfile2.ShowHelp"))));

            this.rbLogfile2.TabStop = true;

            this.toolTip1.SetToolTip(this.rbLogfile2, resources.GetString("rbLogfile2.ToolTip"));

            this.rbLogfile2.UseVisualStyleBackColor = true;

            this.rbLogfile2.CheckedChanged += new System.EventHandler(this.rbLogfile2_CheckedChanged);

            // 

            // label2

            // 

            resources.ApplyResources(this.label2, "label2");

            this.label2.Name = "label2";

            this.helpProvider1.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));

            // 

            // tbLogfileSize

            // 

            resources.ApplyResources(this.tbLogfileSize, "tbLogfileSize");

            this.tbLogfileSize.Name = "tbLogfileSize";

            this.helpProvider1.SetShowHelp(this.tbLogfileSize, ((bool)(resources.GetObject("tbLogfileSize.ShowHelp"))));

            this.toolTip1.SetToolTip(this.tbLogfileSize, resources.GetString("tbLogfileSize.ToolTip"));

            // 

            // rbLogfile1

            // 

            resources.ApplyResources(this.rbLogfile1, "rbLogfile1");

            this.rbLogfile1.Name = "rbLogfile1";

            this.helpProvider1.SetShowHelp(this.rbLogfile1, ((bool)(resources.GetObject("rbLogfile1.ShowHelp"))));

            this.rbLogfile1.TabStop = true;

            this.toolTip1.SetToolTip(this.rbLogfile1, resources.GetString("rbLogfile1.ToolTip"));

            this.rbLogfile1.UseVisualStyleBackColor = true;

            this.rbLogfile1.CheckedChanged += new System.EventHandler(this.rbLogfile1_CheckedChanged);

            // 

            // label6

            // 

            resources.ApplyResources(this.label6, "label6");

            this.label6.Name = "label6";

            this.helpProvider1.SetShowHelp(this.label6, ((bool)(resources.GetObject("label6.ShowHelp"))));

            // 

            // tcConfigpages

            // 

            this.tcConfigpages.Controls.Add(this.tpBlocking);

            this.tcConfigpages.Controls.Add(this.tpNotifications);

            this.tcConfigpages.Controls.Add(this.tpExceptions);

            this.tcConfigpages.Controls.Add(this.tpLicense);

            this.tcConfigpages.Controls.Add(this.tpAdvanced);

            resources.ApplyResources(this.tcConfigpages, "tcConfigpages");

            this.tcConfigpages.Name = "tcConfigpages";

            this.tcConfigpages.SelectedIndex = 0;

            this.helpProvider1.SetShowHelp(this.tcConfigpages, ((bool)(resources.GetObject("tcConfigpages.ShowHelp"))));

            this.tcConfigpages.SelectedIndexChanged += new System.EventHandler(this.tcConfigpages_SelectedIndexChanged);

            // 

            // tpBlocking

            // 

            this.tpBlocking.Controls.Add(this.label13);

            this.tpBlocking.Controls.Add(this.groupBox5);

            this.tpBlocking.Controls.Add(this.groupBox4);

            resources.ApplyResources(this.tpBlocking, "tpBlocking");

            this.tpBlocking.Name = "tpBlocking";

            this.helpProvider1.SetShowHelp(this.tpBlocking, ((bool)(resources.GetObject("tpBlocking.ShowHelp"))));

            this.tpBlocking.UseVisualStyleBackColor = true;

            // 

            // label13

            // 

            resources.ApplyResources(this.label13, "label13");

            this.label13.Name = "label13";

            this.helpProvider1.SetShowHelp(this.label13, ((bool)(resources.GetObject("label13.ShowHelp"))));

            // 

            // groupBox5

            // 

            this.groupBox5.Controls.Add(this.btnExchangeLogPath);

            this.groupBox5.Controls.Add(this.tbExchangeLogPath);

            this.groupBox5.Controls.Add(this.btnFTPfolder);

            this.groupBox5.Controls.Add(this.tbFTPfolder);

            this.groupBox5.Controls.Add(this.cbMonitorFTP);

            this.groupBox5.Controls.Add(this.cbMonitorExchange);

            this.groupBox5.Controls.Add(this.cbMonitorSQLserver);

            this.groupBox5.Controls.Add(this.cbMonitorWindowsLogin);

            this.groupBox5.Controls.Add(this.btnFilezillaFilename);

            this.groupBox5.Controls.Add(this.tbFilezillaFilename);

            this.groupBox5.Controls.Add(this.cbMonitorFilezilla);

            resources.ApplyResources(this.groupBox5, "groupBox5");

            this.groupBox5.Name = "groupBox5";

            this.helpProvider1.SetShowHelp(this.groupBox5, ((bool)(resources.GetObject("groupBox5.ShowHelp"))));

            this.groupBox5.TabStop = false;

            // 

            // btnExchangeLogPath

            // 

            resources.ApplyResources(this.btnExchangeLogPath, "btnExchangeLogPath");

            this.btnExchangeLogPath.ForeColor = System.Drawing.SystemColors.ActiveCaption;

            this.btnExchangeLogPath.Name = "btnExchangeLogPath";

            this.helpProvider1.SetShowHelp(this.btnExchangeLogPath, ((bool)(resources.GetObject("btnExchangeLogPath.ShowHelp"))));

            this.btnExchangeLogPath.UseVisualStyleBackColor = true;

            this.btnExchangeLogPath.Click += new System.EventHandler(this.btnExchangeLogPath_Click);

            // 

            // tbExchangeLogPath

            // 

            resources.ApplyResources(this.tbExchangeLogPath, "tbExchangeLogPath");

            this.tbExchangeLogPath.Name = "tbExchangeLogPath";

            this.tbExchangeLogPath.ReadOnly = true;

            this.helpProvider1.SetShowHelp(this.tbExchangeLogPath, ((bool)(resources.GetObject("tbExchangeLogPath.ShowHelp"))));

            this.toolTip1.SetToolTip(this.tbExchangeLogPath, resources.GetString("tbExchangeLogPath.ToolTip"));

            // 

            // btnFTPfolder

            // 

            resources.ApplyResources(this.btnFTPfolder, "btnFTPfolder");

            this.btnFTPfolder.ForeColor = System.Drawing.SystemColors.ActiveCaption;

            this.btnFTPfolder.Name = "btnFTPfolder";

            this.helpProvider1.SetShowHelp(this.btnFTPfolder, ((bool)(resources.GetObject("btnFTPfolder.ShowHelp"))));

            this.btnFTPfolder.UseVisualStyleBackColor = true;

            this.btnFTPfolder.Click += new System.EventHandler(this.btnFTPfolder_Click);

            // 

            // tbFTPfolder

            // 

            resources.ApplyResources(this.tbFTPfolder, "tbFTPfolder");

            this.tbFTPfolder.Name = "tbFTPfolder";

            this.tbFTPfolder.ReadOnly = true;

            this.helpProvider1.SetShowHelp(this.tbFTPfolder, ((bool)(resources.GetObject("tbFTPfolder.ShowHelp"))));

            this.toolTip1.SetToolTip(this.tbFTPfolder, resources.GetString("tbFTPfolder.ToolTip"));

            // 

            // cbMonitorFTP

            // 

            resources.ApplyResources(this.cbMonitorFTP, "cbMonitorFTP");

            this.cbMonitorFTP.Name = "cbMonitorFTP";

            this.helpProvider1.SetShowHelp(this.cbMonitorFTP, ((bool)(resources.GetObject("cbMonitorFTP.ShowHelp"))));

            this.toolTip1.SetToolTip(this.cbMonitorFTP, resources.GetString("cbMonitorFTP.ToolTip"));

            this.cbMonitorFTP.UseVisualStyleBackColor = true;

            this.cbMonitorFTP.CheckedChanged += new System.EventHandler(this.cbMonitorFTP_CheckedChanged);

            // 

            // cbMonitorExchange

            // 

            resources.ApplyResources(this.cbMonitorExchange, "cbMonitorExchange");

            this.cbMonitorExchange.Name = "cbMonitorExchange";

            this.helpProvider1.SetShowHelp(this.cbMonitorExchange, ((bool)(resources.GetObject("cbMonitorExchange.ShowHelp"))));

            this.toolTip1.SetToolTip(this.cbMonitorExchange, resources.GetString("cbMonitorExchange.ToolTip"));

            this.cbMonitorExchange.UseVisualStyleBackColor = true;

            this.cbMonitorExchange.CheckedChanged += new System.EventHandler(this.cbMonitorExchange_CheckedChanged);

            // 

            // cbMonitorSQLserver

            // 

            resources.ApplyResources(this.cbMonitorSQLserver, "cbMonitorSQLserver");

            this.cbMonitorSQLserver.Name = "cbMonitorSQLserver";

            this.helpProvider1.SetShowHelp(this.cbMonitorSQLserver, ((bool)(resources.GetObject("cbMonitorSQLserver.ShowHelp"))));

            this.toolTip1.SetToolTip(this.cbMonitorSQLserver, resources.GetString("cbMonitorSQLserver.ToolTip"));

            this.cbMonitorSQLserver.UseVisualStyleBackColor = true;

            // 

            // cbMonitorWindowsLogin

            // 

            resources.ApplyResources(this.cbMonitorWindowsLogin, "cbMonitorWindowsLogin");

            this.cbMonitorWindowsLogin.Name = "cbMonitorWindowsLogin";

            this.helpProvider1.SetShowHelp(this.cbMonitorWindowsLogin, ((bool)(resources.GetObject("cbMonitorWindowsLogin.ShowHelp"))));

            this.toolTip1.SetToolTip(this.cbMonitorWindowsLogin, resources.GetString("cbMonitorWindowsLogin.ToolTip"));

            this.cbMonitorWindowsLogin.UseVisualStyleBackColor = true;

            // 

            // btnFilezillaFilename

            // 

            resources.ApplyResources(this.btnFilezillaFilename, "btnFilezillaFilename");

            this.btnFilezillaFilename.ForeColor = System.Drawing.SystemColors.ActiveCaption;

            this.btnFilezillaFilename.Name = "btnFilezillaFilename";

            this.helpProvider1.SetShowHelp(this.btnFilezillaFilename, ((bool)(resources.GetObject("btnFilezillaFilename.ShowHelp"))));

            this.toolTip1.SetToolTip(this.btnFilezillaFilename, resources.GetString("btnFilezillaFilename.ToolTip"));

            this.btnFilezillaFilename.UseVisualStyleBackColor = true;

            this.btnFilezillaFilename.Click += new System.EventHandler(this.btnFilezillaFilename_Click);

            // 

            // tbFilezillaFilename

            // 

            resources.ApplyResources(this.tbFilezillaFilename, "tbFilezillaFilename");

            this.tbFilezillaFilename.Name = "tbFilezillaFilename";

            this.tbFilezillaFilename.ReadOnly = true;

            this.helpProvider1.SetShowHelp(this.tbFilezillaFilename, ((bool)(resources.GetObject("tbFilezillaFilename.ShowHelp"))));

            this.toolTip1.SetToolTip(this.tbFilezillaFilename, resources.GetString("tbFilezillaFilename.ToolTip"));

            // 

            // cbMonitorFilezilla

            // 

            resources.ApplyResources(this.cbMonitorFilezilla, "cbMonitorFilezilla");

            this.cbMonitorFilezilla.Name = "cbMonitorFilezilla";

            this.helpProvider1.SetShowHelp(this.cbMonitorFilezilla, ((bool)(resources.GetObject("cbMonitorFilezilla.ShowHelp"))));

            this.toolTip1.SetToolTip(this.cbMonitorFilezilla, resources.GetString("cbMonitorFilezilla.ToolTip"));

            this.cbMonitorFilezilla.UseVisualStyleBackColor = true;

            this.cbMonitorFilezilla.CheckedChanged += new System.EventHandler(this.cbMonitorFilezilla_CheckedChanged);

            // 

            // groupBox4

            // 

            this.groupBox4.Controls.Add(this.label11);

            this.groupBox4.Controls.Add(this.tbBotnetTrigger24h);

            this.groupBox4.Controls.Add(this.label12);

            this.groupBox4.Controls.Add(this.label15);

            this.groupBox4.Controls.Add(this.tbBotnetTrigger);

            this.groupBox4.Controls.Add(this.label16);

            this.groupBox4.Controls.Add(this.label9);

            this.groupBox4.Controls.Add(this.tbUnblockAfterRepeats);

            this.groupBox4.Controls.Add(this.label10);

            this.groupBox4.Controls.Add(this.label7);

            this.groupBox4.Controls.Add(this.tbAttackTrigger24h);

            this.groupBox4.Controls.Add(this.label8);

            this.groupBox4.Controls.Add(this.label6);

            this.groupBox4.Controls.Add(this.tbUnblockAfter);

            this.groupBox4.Controls.Add(this.label5);

            this.groupBox4.Controls.Add(this.label4);

            this.groupBox4.Controls.Add(this.tbAttackTrigger);

            this.groupBox4.Controls.Add(this.label3);

            resources.ApplyResources(this.groupBox4, "groupBox4");

            this.groupBox4.Name = "groupBox4";

            this.helpProvider1.SetShowHelp(this.groupBox4, ((bool)(resources.GetObject("groupBox4.ShowHelp"))));

            this.groupBox4.TabStop = false;

            // 

            // label11

            // 

            resources.ApplyResources(this.label11, "label11");

            this.label11.Name = "label11";

            this.helpProvider1.SetShowHelp(this.label11, ((bool)(resources.GetObject("label11.ShowHelp"))));

            // 

            // tbBotnetTrigger24h

            // 

            resources.ApplyResources(this.tbBotnetTrigger24h, "tbBotnetTrigger24h");

            this.tbBotnetTrigger24h.Name = "tbBotnetTrigger24h";

            this.helpProvider1.SetShowHelp(this.tbBotnetTrigger24h, ((bool)(resources.GetObject("tbBotnetTrigger24h.ShowHelp"))));

            this.toolTip1.SetToolTip(this.tbBotnetTrigger24h, resources.GetString("tbBotnetTrigger24h.ToolTip"));

            // 

            // label12

            // 

            resources.ApplyResources(this.label12, "label12");

            this.label12.Name = "label12";

            this.helpProvider1.SetShowHelp(this.label12, ((bool)(resources.GetObject("label12.ShowHelp"))));

            // 

            // label15

            // 

            resources.ApplyResources(this.label15, "label15");

            this.label15.Name = "label15";

            this.helpProvider1.SetShowHelp(this.label15, ((bool)(resources.GetObject("label15.ShowHelp"))));

            // 

            // tbBotnetTrigger

            // 

            resources.ApplyResources(this.tbBotnetTrigger, "tbBotnetTrigger");

            this.tbBotnetTrigger.Name = "tbBotnetTrigger";

            this.helpProvider1.SetShowHelp(this.tbBotnetTrigger, ((bool)(resources.GetObject("tbBotnetTrigger.ShowHelp"))));

            this.toolTip1.SetToolTip(this.tbBotnetTrigger, resources.GetString("tbBotnetTrigger.ToolTip"));

            // 

            // label16

            // 

            resources.ApplyResources(this.label16, "label16");

            this.label16.Name = "label16";

            this.helpProvider1.SetShowHelp(this.label16, ((bool)(resources.GetObject("label16.ShowHelp"))));

            // 

            // label9

            // 

            resources.ApplyResources(this.label9, "label9");

            this.label9.Name = "label9";

            this.helpProvider1.SetShowHelp(this.label9, ((bool)(resources.GetObject("label9.ShowHelp"))));

            // 

            // tbUnblockAfterRepeats

            // 

            resources.ApplyResources(this.tbUnblockAfterRepeats, "tbUnblockAfterRepeats");

            this.tbUnblockAfterRepeats.Name = "tbUnblockAfterRepeats";

            this.helpProvider1.SetShowHelp(this.tbUnblockAfterRepeats, ((bool)(resources.GetObject("tbUnblockAfterRepeats.ShowHelp"))));

            this.toolTip1.SetToolTip(this.tbUnblockAfterRepeats, resources.GetString("tbUnblockAfterRepeats.ToolTip"));

            // 

            // label10

            // 

            resources.ApplyResources(this.label10, "label10");

            this.label10.Name = "label10";

            this.helpProvider1.SetShowHelp(this.label10, ((bool)(resources.GetObject("label10.ShowHelp"))));

            // 

            // label7

            // 

            resources.ApplyResources(this.label7, "label7");

            this.label7.Name = "label7";

            this.helpProvider1.SetShowHelp(this.label7, ((bool)(resources.GetObject("label7.ShowHelp"))));

            // 

            // tbAttackTrigger24h

            // 

            resources.ApplyResources(this.tbAttackTrigger24h, "tbAttackTrigger24h");

            this.tbAttackTrigger24h.Name = "tbAttackTrigger24h";

            this.helpProvider1.SetShowHelp(this.tbAttackTrigger24h, ((bool)(resources.GetObject("tbAttackTrigger24h.ShowHelp"))));

            this.toolTip1.SetToolTip(this.tbAttackTrigger24h, resources.GetString("tbAttackTrigger24h.ToolTip"));

            // 

            // label8

            // 

            resources.ApplyResources(this.label8, "label8");

            this.label8.Name = "label8";

            this.helpProvider1.SetShowHelp(this.label8, ((bool)(resources.GetObject("label8.ShowHelp"))));

            // 

            // tbUnblockAfter

            // 

            resources.ApplyResources(this.tbUnblockAfter, "tbUnblockAfter");

            this.tbUnblockAfter.Name = "tbUnblockAfter";

            this.helpProvider1.SetShowHelp(this.tbUnblockAfter, ((bool)(resources.GetObject("tbUnblockAfter.ShowHelp"))));

            this.toolTip1.SetToolTip(this.tbUnblockAfter, resources.GetString("tbUnblockAfter.ToolTip"));

            // 

            // label5

            // 

            resources.ApplyResources(this.label5, "label5");

            this.label5.Name = "label5";

            this.helpProvider1.SetShowHelp(this.label5, ((bool)(resources.GetObject("label5.ShowHelp"))));

            // 

            // label4

            // 

            resources.ApplyResources(this.label4, "label4");

            this.label4.Name = "label4";

            this.helpProvider1.SetShowHelp(this.label4, ((bool)(resources.GetObject("label4.ShowHelp"))));

            // 

            // tbAttackTrigger

            // 

            resources.ApplyResources(this.tbAttackTrigger, "tbAttackTrigger");

            this.tbAttackTrigger.Name = "tbAttackTrigger";

            this.helpProvider1.SetShowHelp(this.tbAttackTrigger, ((bool)(resources.GetObject("tbAttackTrigger.ShowHelp"))));

            this.toolTip1.SetToolTip(this.tbAttackTrigger, resources.GetString("tbAttackTrigger.ToolTip"));

            // 

            // label3

            // 

            resources.ApplyResources(this.label3, "label3");

            this.label3.Name = "label3";

            this.helpProvider1.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));

            // 

            // tpNotifications

            // 

            this.tpNotifications.Controls.Add(this.cbEmailWeekly);

            this.tpNotifications.Controls.Add(this.label1);

            this.tpNotifications.Controls.Add(this.tbAdminEmail);

            this.tpNotifications.Controls.Add(this.cbEmailDaily);

            this.tpNotifications.Controls.Add(this.cbEmailEach);

            this.tpNotifications.Controls.Add(this.label14);

            resources.ApplyResources(this.tpNotifications, "tpNotifications");

            this.tpNotifications.Name = "tpNotifications";

            this.helpProvider1.SetShowHelp(this.tpNotifications, ((bool)(resources.GetObject("tpNotifications.ShowHelp"))));

            this.tpNotifications.UseVisualStyleBackColor = true;

            // 

            // cbEmailWeekly

            // 

            resources.ApplyResources(this.cbEmailWeekly, "cbEmailWeekly");

            this.cbEmailWeekly.Name = "cbEmailWeekly";

            this.helpProvider1.SetShowHelp(this.cbEmailWeekly, ((bool)(resources.GetObject("cbEmailWeekly.ShowHelp"))));

            this.toolTip1.SetToolTip(this.cbEmailWeekly, resources.GetString("cbEmailWeekly.ToolTip"));

            this.cbEmailWeekly.UseVisualStyleBackColor = true;

            // 

            // label1

            // 

            resources.ApplyResources(this.label1, "label1");

            this.label1.Name = "label1";

            this.helpProvider1.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));

            // 

            // tbAdminEmail

            // 

            resources.ApplyResources(this.tbAdminEmail, "tbAdminEmail");

            this.tbAdminEmail.Name = "tbAdminEmail";

            this.helpProvider1.SetShowHelp(this.tbAdminEmail, ((bool)(resources.GetObject("tbAdminEmail.ShowHelp"))));

            this.toolTip1.SetToolTip(this.tbAdminEmail, resources.GetString("tbAdminEmail.ToolTip"));

            // 

            // cbEmailDaily

            // 

            resources.ApplyResources(this.cbEmailDaily, "cbEmailDaily");

            this.cbEmailDaily.Name = "cbEmailDaily";

            this.helpProvider1.SetShowHelp(this.cbEmailDaily, ((bool)(resources.GetObject("cbEmailDaily.ShowHelp"))));

            this.toolTip1.SetToolTip(this.cbEmailDaily, resources.GetString("cbEmailDaily.ToolTip"));

            this.cbEmailDaily.UseVisualStyleBackColor = true;

            // 

            // cbEmailEach

            // 

            resources.ApplyResources(this.cbEmailEach, "cbEmailEach");

            this.cbEmailEach.Name = "cbEmailEach";

            this.helpProvider1.SetShowHelp(this.cbEmailEach, ((bool)(resources.GetObject("cbEmailEach.ShowHelp"))));

            this.toolTip1.SetToolTip(this.cbEmailEach, resources.GetString("cbEmailEach.ToolTip"));

            this.cbEmailEach.UseVisualStyleBackColor = true;

            // 

            // label14

            // 

            resources.ApplyResources(this.label14, "label14");

            this.label14.Name = "label14";

            this.helpProvider1.SetShowHelp(this.label14, ((bool)(resources.GetObject("label14.ShowHelp"))));

            // 

            // tpExceptions

            // 

            this.tpExceptions.Controls.Add(this.groupBox3);

            this.tpExceptions.Controls.Add(this.groupBox1);

            this.tpExceptions.Controls.Add(this.label22);

            resources.ApplyResources(this.tpExceptions, "tpExceptions");

            this.tpExceptions.Name = "tpExceptions";

            this.helpProvider1.SetShowHelp(this.tpExceptions, ((bool)(resources.GetObject("tpExceptions.ShowHelp"))));

            this.tpExceptions.UseVisualStyleBackColor = true;

            // 

            // groupBox3

            // 

            this.groupBox3.Controls.Add(this.btnEditIPrange);

            this.groupBox3.Controls.Add(this.btnRemoveIPrange);

            this.groupBox3.Controls.Add(this.btnAddIPrange);

            this.groupBox3.Controls.Add(this.lbIPranges);

            resources.ApplyResources(this.groupBox3, "groupBox3");

            this.groupBox3.Name = "groupBox3";

            this.helpProvider1.SetShowHelp(this.groupBox3, ((bool)(resources.GetObject("groupBox3.ShowHelp"))));

            this.groupBox3.TabStop = false;

            // 

            // btnEditIPrange

            // 

            resources.ApplyResources(this.btnEditIPrange, "btnEditIPrange");

            this.btnEditIPrange.Name = "btnEditIPrange";

            this.helpProvider1.SetShowHelp(this.btnEditIPrange, ((bool)(resources.GetObject("btnEditIPrange.ShowHelp"))));

            this.toolTip1.SetToolTip(this.btnEditIPrange, resources.GetString("btnEditIPrange.ToolTip"));

            this.btnEditIPrange.UseVisualStyleBackColor = true;

            this.btnEditIPrange.Click += new System.EventHandler(this.btnEditIPrange_Click_1);

            // 

            // btnRemoveIPrange

            // 

            resources.ApplyResources(this.btnRemoveIPrange, "btnRemoveIPrange");

            this.btnRemoveIPrange.Name = "btnRemoveIPrange";

            this.helpProvider1.SetShowHelp(this.btnRemoveIPrange, ((bool)(resources.GetObject("btnRemoveIPrange.ShowHelp"))));

            this.toolTip1.SetToolTip(this.btnRemoveIPrange, resources.GetString("btnRemoveIPrange.ToolTip"));

            this.btnRemoveIPrange.UseVisualStyleBackColor = true;

            this.btnRemoveIPrange.Click += new System.EventHandler(this.btnRemoveIPrange_Click_1);

            // 

            // btnAddIPrange

            // 

            resources.ApplyResources(this.btnAddIPrange, "btnAddIPrange");

            this.btnAddIPrange.Name = "btnAddIPrange";

            this.helpProvider1.SetShowHelp(this.btnAddIPrange, ((bool)(resources.GetObject("btnAddIPrange.ShowHelp"))));

            this.toolTip1.SetToolTip(this.btnAddIPrange, resources.GetString("btnAddIPrange.ToolTip"));

            this.btnAddIPrange.UseVisualStyleBackColor = true;

            this.btnAddIPrange.Click += new System.EventHandler(this.btnAddIPrange_Click_1);

            // 

            // lbIPranges

            // 

            this.lbIPranges.FormattingEnabled = true;

            resources.ApplyResources(this.lbIPranges, "lbIPranges");

            this.lbIPranges.Name = "lbIPranges";

            this.helpProvider1.SetShowHelp(this.lbIPranges, ((bool)(resources.GetObject("lbIPranges.ShowHelp"))));

            this.toolTip1.SetToolTip(this.lbIPranges, resources.GetString("lbIPranges.ToolTip"));

            this.lbIPranges.SelectedIndexChanged += new System.EventHandler(this.lbIPranges_SelectedIndexChanged_1);

            this.lbIPranges.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lbIPranges_MouseDoubleClick);

            // 

            // groupBox1

            // 

            this.groupBox1.Controls.Add(this.btnAddNBaccount);

            this.groupBox1.Controls.Add(this.btnDeleteNBaccount);

            this.groupBox1.Controls.Add(this.lbNonblockUsers);

            this.groupBox1.Controls.Add(this.btnEditNBaccount);

            resources.ApplyResources(this.groupBox1, "groupBox1");

            this.groupBox1.Name = "groupBox1";

            this.helpProvider1.SetShowHelp(this.groupBox1, ((bool)(resources.GetObject("groupBox1.ShowHelp"))));

            this.groupBox1.TabStop = false;

            // 

            // btnAddNBaccount

            // 

            this.helpProvider1.SetHelpString(this.btnAddNBaccount, resources.GetString("btnAddNBaccount.HelpString"));

            resources.ApplyResources(this.btnAddNBaccount, "btnAddNBaccount");

            this.btnAddNBaccount.Name = "btnAddNBaccount";

            this.helpProvider1.SetShowHelp(this.btnAddNBaccount, ((bool)(resources.GetObject("btnAddNBaccount.ShowHelp"))));

            this.toolTip1.SetToolTip(this.btnAddNBaccount, resources.GetString("btnAddNBaccount.ToolTip"));

            this.btnAddNBaccount.UseVisualStyleBackColor = true;

            this.btnAddNBaccount.Click += new System.EventHandler(this.btnAddNBaccount_Click);

            // 

            // btnDeleteNBaccount

            // 

            this.helpProvider1.SetHelpString(this.btnDeleteNBaccount, resources.GetString("btnDeleteNBaccount.HelpString"));

            resources.ApplyResources(this.btnDeleteNBaccount, "btnDeleteNBaccount");

            this.btnDeleteNBaccount.Name = "btnDeleteNBaccount";

            this.helpProvider1.SetShowHelp(this.btnDeleteNBaccount, ((bool)(resources.GetObject("btnDeleteNBaccount.ShowHelp"))));

            this.toolTip1.SetToolTip(this.btnDeleteNBaccount, resources.GetString("btnDeleteNBaccount.ToolTip"));

            this.btnDeleteNBaccount.UseVisualStyleBackColor = true;

            this.btnDeleteNBaccount.Click += new System.EventHandler(this.btnDeleteNBaccount_Click);

            // 

            // lbNonblockUsers

            // 

            this.lbNonblockUsers.FormattingEnabled = true;

            this.helpProvider1.SetHelpString(this.lbNonblockUsers, resources.GetString("lbNonblockUsers.HelpString"));

            resources.ApplyResources(this.lbNonblockUsers, "lbNonblockUsers");

            this.lbNonblockUsers.Name = "lbNonblockUsers";

            this.helpProvider1.SetShowHelp(this.lbNonblockUsers, ((bool)(resources.GetObject("lbNonblockUsers.ShowHelp"))));

            this.toolTip1.SetToolTip(this.lbNonblockUsers, resources.GetString("lbNonblockUsers.ToolTip"));

            this.lbNonblockUsers.SelectedIndexChanged += new System.EventHandler(this.lbNonblockUsers_SelectedIndexChanged);

            this.lbNonblockUsers.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lbNonblockUsers_MouseDoubleClick);

            // 

            // btnEditNBaccount

            // 

            this.helpProvider1.SetHelpString(this.btnEditNBaccount, resources.GetString("btnEditNBaccount.HelpString"));

            resources.ApplyResources(this.btnEditNBaccount, "btnEditNBaccount");

            this.btnEditNBaccount.Name = "btnEditNBaccount";

            this.helpProvider1.SetShowHelp(this.btnEditNBaccount, ((bool)(resources.GetObject("btnEditNBaccount.ShowHelp"))));

            this.toolTip1.SetToolTip(this.btnEditNBaccount, resources.GetString("btnEditNBaccount.ToolTip"));

            this.btnEditNBaccount.UseVisualStyleBackColor = true;

            this.btnEditNBaccount.Click += new System.EventHandler(this.btnEditNBaccount_Click);

            // 

            // label22

            // 

            resources.ApplyResources(this.label22, "label22");

            this.label22.Name = "label22";

            this.helpProvider1.SetShowHelp(this.label22, ((bool)(resources.GetObject("label22.ShowHelp"))));

            // 

            // tpLicense

            // 

            this.tpLicense.Controls.Add(this.btnEnterLicense);

            this.tpLicense.Controls.Add(this.licensestate);

            this.tpLicense.Controls.Add(this.tbNotifyExpire);

            this.tpLicense.Controls.Add(this.cbNotifyExpire);

            this.tpLicense.Controls.Add(this.label25);

            resources.ApplyResources(this.tpLicense, "tpLicense");

            this.tpLicense.Name = "tpLicense";

            this.helpProvider1.SetShowHelp(this.tpLicense, ((bool)(resources.GetObject("tpLicense.ShowHelp"))));

            this.tpLicense.UseVisualStyleBackColor = true;

            // 

            // tbNotifyExpire

            // 

            this.helpProvider1.SetHelpString(this.tbNotifyExpire, resources.GetString("tbNotifyExpire.HelpString"));

            resources.ApplyResources(this.tbNotifyExpire, "tbNotifyExpire");

            this.tbNotifyExpire.Name = "tbNotifyExpire";

            this.helpProvider1.SetShowHelp(this.tbNotifyExpire, ((bool)(resources.GetObject("tbNotifyExpire.ShowHelp"))));

            this.toolTip1.SetToolTip(this.tbNotifyExpire, resources.GetString("tbNotifyExpire.ToolTip"));

            // 

            // cbNotifyExpire

            // 

            resources.ApplyResources(this.cbNotifyExpire, "cbNotifyExpire");

            this.helpProvider1.SetHelpString(this.cbNotifyExpire, resources.GetString("cbNotifyExpire.HelpString"));

            this.cbNotifyExpire.Name = "cbNotifyExpire";

            this.helpProvider1.SetShowHelp(this.cbNotifyExpire, ((bool)(resources.GetObject("cbNotifyExpire.ShowHelp"))));

            this.toolTip1.SetToolTip(this.cbNotifyExpire, resources.GetString("cbNotifyExpire.ToolTip"));

            this.cbNotifyExpire.UseVisualStyleBackColor = true;

            this.cbNotifyExpire.CheckedChanged += new System.EventHandler(this.cbNotifyExpire_CheckedChanged);

            // 

            // label25

            // 

            resources.ApplyResources(this.label25, "label25");

            this.label25.Name = "label25";

            this.helpProvider1.SetShowHelp(this.label25, ((bool)(resources.GetObject("label25.ShowHelp"))));

            // 

            // tpAdvanced

            // 

            this.tpAdvanced.Controls.Add(this.label29);

            this.tpAdvanced.Controls.Add(this.groupBox2);

            resources.ApplyResources(this.tpAdvanced, "tpAdvanced");

            this.tpAdvanced.Name = "tpAdvanced";

            this.helpProvider1.SetShowHelp(this.tpAdvanced, ((bool)(resources.GetObject("tpAdvanced.ShowHelp"))));

            this.tpAdvanced.UseVisualStyleBackColor = true;

            // 

            // label29

            // 

            resources.ApplyResources(this.label29, "label29");

            this.label29.Name = "label29";

            this.helpProvider1.SetShowHelp(this.label29, ((bool)(resources.GetObject("label29.ShowHelp"))));

            // 

            // errorProvider1

            // 

            this.errorProvider1.ContainerControl = this;

            // 

            // FormConfig

            // 

            this.AcceptButton = this.btnOK;

            resources.ApplyResources(this, "$this");

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            this.CancelButton = this.btnCancel;

            this.Controls.Add(this.tcConfigpages);

            this.Controls.Add(this.btnHelp);

            this.Controls.Add(this.btnCancel);

            this.Controls.Add(this.btnOK);

            this.HelpButton = true;

            this.MaximizeBox = false;

            this.MinimizeBox = false;

            this.Name = "FormConfig";

            this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));

            this.Load += new System.EventHandler(this.FormConfig_Load);

            this.groupBox2.ResumeLayout(false);

            this.groupBox2.PerformLayout();

            this.tcConfigpages.ResumeLayout(false);

            this.tpBlocking.ResumeLayout(false);

            this.tpBlocking.PerformLayout();

            this.groupBox5.ResumeLayout(false);

            this.groupBox5.PerformLayout();

            this.groupBox4.ResumeLayout(false);

            this.groupBox4.PerformLayout();

            this.tpNotifications.ResumeLayout(false);

            this.tpNotifications.PerformLayout();

            this.tpExceptions.ResumeLayout(false);

            this.tpExceptions.PerformLayout();

            this.groupBox3.ResumeLayout(false);

            this.groupBox1.ResumeLayout(false);

            this.tpLicense.ResumeLayout(false);

            this.tpLicense.PerformLayout();

            this.tpAdvanced.ResumeLayout(false);

            this.tpAdvanced.PerformLayout();

            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();

            this.ResumeLayout(false);

        }

        #endregion

    }

}
