namespace SQLMon
{
    using System.ComponentModel;
    using System.Windows.Forms;

    public partial class Monitor
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private ToolStrip toolStrip1;
        private ToolStripButton tbRefresh;
        private ToolStripButton tbKill;
        private ToolStripLabel toolStripLabel1;
        private ToolStripComboBox tcbStatuses;
        private DataGridView dgvProcesses;
        private RichTextBox rtbSQL;
        private SplitContainer splitContainer1;
        private ToolStripLabel tslServer;
        private ToolStripComboBox tcbServers;
        private ToolStripLabel toolStripLabel3;
        private ToolStripTextBox ttbUserName;
        private ToolStripLabel toolStripLabel4;
        private ToolStripTextBox ttbPassword;
        private ToolStripButton tbProcesses;
        private ToolStripButton tbJobs;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private DataGridViewTextBoxColumn spid;
        private DataGridViewTextBoxColumn blocked;
        private DataGridViewTextBoxColumn dbid;
        private DataGridViewTextBoxColumn cpu;
        private DataGridViewTextBoxColumn physical_io;
        private DataGridViewTextBoxColumn login_time;
        private DataGridViewTextBoxColumn LastRequestStart;
        private DataGridViewTextBoxColumn LastRequestEnd;
        private DataGridViewTextBoxColumn status;
        private DataGridViewTextBoxColumn hostname;
        private DataGridViewTextBoxColumn program_name;
        private DataGridViewTextBoxColumn hostprocess;
        private DataGridViewTextBoxColumn cmd;
        private DataGridViewTextBoxColumn loginname;
        private ToolStripButton tbProjectHomepage;
        private ToolStripComboBox tcbRefreshIntervals;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(Monitor));
            var cellStyle1 = new DataGridViewCellStyle();
            var cellStyle2 = new DataGridViewCellStyle();
            this.toolStrip1 = new ToolStrip();
            this.tbProcesses = new ToolStripButton();
            this.tbJobs = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.tbRefresh = new ToolStripButton();
            this.tbKill = new ToolStripButton();
            this.tbProjectHomepage = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.toolStripLabel1 = new ToolStripLabel();
            this.tcbStatuses = new ToolStripComboBox();
            this.tslServer = new ToolStripLabel();
            this.tcbServers = new ToolStripComboBox();
            this.toolStripLabel3 = new ToolStripLabel();
            this.ttbUserName = new ToolStripTextBox();
            this.toolStripLabel4 = new ToolStripLabel();
            this.ttbPassword = new ToolStripTextBox();
            this.dgvProcesses = new DataGridView();
            this.spid = new DataGridViewTextBoxColumn();
            this.blocked = new DataGridViewTextBoxColumn();
            this.dbid = new DataGridViewTextBoxColumn();
            this.cpu = new DataGridViewTextBoxColumn();
            this.physical_io = new DataGridViewTextBoxColumn();
            this.login_time = new DataGridViewTextBoxColumn();
            this.LastRequestStart = new DataGridViewTextBoxColumn();
            this.LastRequestEnd = new DataGridViewTextBoxColumn();
            this.status = new DataGridViewTextBoxColumn();
            this.hostname = new DataGridViewTextBoxColumn();
            this.program_name = new DataGridViewTextBoxColumn();
            this.hostprocess = new DataGridViewTextBoxColumn();
            this.cmd = new DataGridViewTextBoxColumn();
            this.loginname = new DataGridViewTextBoxColumn();
            this.rtbSQL = new RichTextBox();
            this.splitContainer1 = new SplitContainer();
            this.tcbRefreshIntervals = new ToolStripComboBox();
            this.toolStrip1.SuspendLayout();
            ((ISupportInitialize)(this.dgvProcesses)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();

            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.tbProcesses,
            this.tbJobs,
            this.toolStripSeparator1,
            this.tbRefresh,
            this.tcbRefreshIntervals,
            this.tbKill,
            this.tbProjectHomepage,
            this.toolStripSeparator2,
            this.toolStripLabel1,
            this.tcbStatuses,
            this.tslServer,
            this.tcbServers,
            this.toolStripLabel3,
            this.ttbUserName,
            this.toolStripLabel4,
            this.ttbPassword});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(851, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";

            // 
            // tbProcesses
            // 
            this.tbProcesses.CheckOnClick = true;
            this.tbProcesses.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tbProcesses.Image = ((System.Drawing.Image)(resources.GetObject("tbProcesses.Image")));
            this.tbProcesses.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbProcesses.Name = "tbProcesses";
            this.tbProcesses.Size = new System.Drawing.Size(23, 22);
            this.tbProcesses.Text = "Processes";
            this.tbProcesses.Click += new System.EventHandler(this.OnProcessesClick);

            // 
            // tbJobs
            // 
            this.tbJobs.CheckOnClick = true;
            this.tbJobs.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tbJobs.Image = ((System.Drawing.Image)(resources.GetObject("tbJobs.Image")));
            this.tbJobs.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbJobs.Name = "tbJobs";
            this.tbJobs.Size = new System.Drawing.Size(23, 22);
            this.tbJobs.Text = "Jobs";
            this.tbJobs.Click += new System.EventHandler(this.OnJobsClick);

            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);

            // 
            // tbRefresh
            // 
            this.tbRefresh.Image = ((System.Drawing.Image)(resources.GetObject("tbRefresh.Image")));
            this.tbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbRefresh.Name = "tbRefresh";
            this.tbRefresh.Size = new System.Drawing.Size(72, 22);
            this.tbRefresh.Text = "Refresh";
            this.tbRefresh.Click += new System.EventHandler(this.OnRefreshClick);

            // 
            // tbKill
            // 
            this.tbKill.Image = ((System.Drawing.Image)(resources.GetObject("tbKill.Image")));
            this.tbKill.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbKill.Name = "tbKill";
            this.tbKill.Size = new System.Drawing.Size(45, 22);
            this.tbKill.Text = "Kill";
            this.tbKill.Click += new System.EventHandler(this.OnKillClick);

            // 
            // tbProjectHomepage
            // 
            this.tbProjectHomepage.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tbProjectHomepage.Image = ((System.Drawing.Image)(resources.GetObject("tbProjectHomepage.Image")));
            this.tbProjectHomepage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbProjectHomepage.Name = "tbProjectHomepage";
            this.tbProjectHomepage.Size = new System.Drawing.Size(23, 22);
            this.tbProjectHomepage.Text = "Project Homepage";
            this.tbProjectHomepage.Click += new System.EventHandler(this.OnProjectHomepageClick);

            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);

            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Margin = new Padding(1, 1, 0, 2);
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(46, 22);
            this.toolStripLabel1.Text = "Status:";

            // 
            // tcbStatuses
            // 
            this.tcbStatuses.DropDownStyle = ComboBoxStyle.DropDownList;
            this.tcbStatuses.Name = "tcbStatuses";
            this.tcbStatuses.Size = new System.Drawing.Size(95, 25);

            // 
            // tslServer
            // 
            this.tslServer.IsLink = true;
            this.tslServer.Name = "tslServer";
            this.tslServer.Size = new System.Drawing.Size(48, 22);
            this.tslServer.Text = "Server:";
            this.tslServer.ToolTipText = "Auto find local lan sql server instances";
            this.tslServer.Click += new System.EventHandler(this.OnServerClick);

            // 
            // tcbServers
            // 
            this.tcbServers.Name = "tcbServers";
            this.tcbServers.Size = new System.Drawing.Size(100, 25);
            this.tcbServers.Text = "(local)";
            this.tcbServers.SelectedIndexChanged += new System.EventHandler(this.OnServersSelectedIndexChanged);

            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(38, 22);
            this.toolStripLabel3.Text = "User:";

            // 
            // ttbUserName
            // 
            this.ttbUserName.Name = "ttbUserName";
            this.ttbUserName.Size = new System.Drawing.Size(70, 25);
            this.ttbUserName.Text = "sa";

            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Size = new System.Drawing.Size(67, 22);
            this.toolStripLabel4.Text = "Password:";

            // 
            // ttbPassword
            // 
            this.ttbPassword.Name = "ttbPassword";
            this.ttbPassword.Size = new System.Drawing.Size(90, 23);

            // 
            // dgvProcesses
            // 
            this.dgvProcesses.AllowUserToAddRows = false;
            this.dgvProcesses.AllowUserToDeleteRows = false;
            this.dgvProcesses.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvProcesses.Columns.AddRange(new DataGridViewColumn[] {
            this.spid,
            this.blocked,
            this.dbid,
            this.cpu,
            this.physical_io,
            this.login_time,
            this.LastRequestStart,
            this.LastRequestEnd,
            this.status,
            this.hostname,
            this.program_name,
            this.hostprocess,
            this.cmd,
            this.loginname});
            this.dgvProcesses.Dock = DockStyle.Fill;
            this.dgvProcesses.Location = new System.Drawing.Point(0, 0);
            this.dgvProcesses.Name = "dgvProcesses";
            this.dgvProcesses.ReadOnly = true;
            this.dgvProcesses.RowHeadersVisible = false;
            this.dgvProcesses.RowTemplate.Height = 24;
            this.dgvProcesses.ShowRowErrors = false;
            this.dgvProcesses.Size = new System.Drawing.Size(851, 254);
            this.dgvProcesses.TabIndex = 1;
            this.dgvProcesses.CellDoubleClick += new DataGridViewCellEventHandler(this.OnProcessesCellDoubleClick);
            this.dgvProcesses.RowEnter += new DataGridViewCellEventHandler(this.OnProcessesRowEnter);

            // 
            // spid
            // 
            this.spid.DataPropertyName = "spid";
            this.spid.FillWeight = 40F;
            this.spid.HeaderText = "Id";
            this.spid.Name = "spid";
            this.spid.ReadOnly = true;
            this.spid.Width = 40;

            // 
            // blocked
            // 
            this.blocked.DataPropertyName = "blocked";
            this.blocked.HeaderText = "Blocked";
            this.blocked.Name = "blocked";
            this.blocked.ReadOnly = true;
            this.blocked.Visible = false;

            // 
            // dbid
            // 
            this.dbid.DataPropertyName = "db";
            this.dbid.HeaderText = "DB";
            this.dbid.Name = "dbid";
            this.dbid.ReadOnly = true;
            this.dbid.Visible = false;

            // 
            // cpu
            // 
            this.cpu.DataPropertyName = "cpu";
            this.cpu.FillWeight = 60F;
            this.cpu.HeaderText = "CPU(ms)";
            this.cpu.Name = "cpu";
            this.cpu.ReadOnly = true;
            this.cpu.Width = 60;

            // 
            // physical_io
            // 
            this.physical_io.DataPropertyName = "physical_io";
            this.physical_io.FillWeight = 45F;
            this.physical_io.HeaderText = "IO";
            this.physical_io.Name = "physical_io";
            this.physical_io.ReadOnly = true;
            this.physical_io.Width = 45;

            // 
            // login_time
            // 
            this.login_time.DataPropertyName = "login_time";
            this.login_time.HeaderText = "Login Time";
            this.login_time.Name = "login_time";
            this.login_time.ReadOnly = true;

            // 
            // LastRequestStart
            // 
            this.LastRequestStart.DataPropertyName = "last_batch_begin";
            cellStyle1.Format = "G";
            cellStyle1.NullValue = null;
            this.LastRequestStart.DefaultCellStyle = cellStyle1;
            this.LastRequestStart.FillWeight = 110F;
            this.LastRequestStart.HeaderText = "Request Start";
            this.LastRequestStart.Name = "LastRequestStart";
            this.LastRequestStart.ReadOnly = true;
            this.LastRequestStart.Width = 110;

            // 
            // LastRequestEnd
            // 
            this.LastRequestEnd.DataPropertyName = "last_batch_end";
            cellStyle2.Format = "G";
            cellStyle2.NullValue = null;
            this.LastRequestEnd.DefaultCellStyle = cellStyle2;
            this.LastRequestEnd.FillWeight = 110F;
            this.LastRequestEnd.HeaderText = "Request End";
            this.LastRequestEnd.Name = "LastRequestEnd";
            this.LastRequestEnd.ReadOnly = true;
            this.LastRequestEnd.Width = 110;

            // 
            // status
            // 
            this.status.DataPropertyName = "status";
            this.status.FillWeight = 70F;
            this.status.HeaderText = "Status";
            this.status.Name = "status";
            this.status.ReadOnly = true;
            this.status.Width = 70;

            // 
            // hostname
            // 
            this.hostname.DataPropertyName = "hostname";
            this.hostname.FillWeight = 85F;
            this.hostname.HeaderText = "Host Name";
            this.hostname.Name = "hostname";
            this.hostname.ReadOnly = true;
            this.hostname.Width = 85;

            // 
            // program_name
            // 
            this.program_name.DataPropertyName = "program_name";
            this.program_name.HeaderText = "Program";
            this.program_name.Name = "program_name";
            this.program_name.ReadOnly = true;

            // 
            // hostprocess
            // 
            this.hostprocess.DataPropertyName = "hostprocess";
            this.hostprocess.FillWeight = 90F;
            this.hostprocess.HeaderText = "Host Process";
            this.hostprocess.Name = "hostprocess";
            this.hostprocess.ReadOnly = true;
            this.hostprocess.Width = 90;

            // 
            // cmd
            // 
            this.cmd.DataPropertyName = "cmd";
            this.cmd.HeaderText = "Command";
            this.cmd.Name = "cmd";
            this.cmd.ReadOnly = true;
            this.cmd.Visible = false;

            // 
            // loginname
            // 
            this.loginname.DataPropertyName = "loginname";
            this.loginname.FillWeight = 60F;
            this.loginname.HeaderText = "User";
            this.loginname.Name = "loginname";
            this.loginname.ReadOnly = true;
            this.loginname.Width = 60;

            // 
            // rtbSQL
            // 
            this.rtbSQL.Dock = DockStyle.Fill;
            this.rtbSQL.Location = new System.Drawing.Point(0, 0);
            this.rtbSQL.Name = "rtbSQL";
            this.rtbSQL.Size = new System.Drawing.Size(851, 120);
            this.rtbSQL.TabIndex = 2;
            this.rtbSQL.Text = string.Empty;

            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 25);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;

            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.dgvProcesses);

            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.rtbSQL);
            this.splitContainer1.Size = new System.Drawing.Size(851, 378);
            this.splitContainer1.SplitterDistance = 254;
            this.splitContainer1.TabIndex = 3;

            // 
            // tcbRefreshIntervals
            // 
            this.tcbRefreshIntervals.Name = "tcbRefreshIntervals";
            this.tcbRefreshIntervals.Size = new System.Drawing.Size(75, 25);
            this.tcbRefreshIntervals.TextChanged += new System.EventHandler(this.OnRefreshIntervalsTextChanged);

            // 
            // Monitor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(851, 403);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "Monitor";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SQLMon";
            this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            this.KeyDown += new KeyEventHandler(this.OnFormKeyDown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((ISupportInitialize)(this.dgvProcesses)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
