/*
 * A form that lists SQL Server sessions or SQL Server Agent jobs from a chosen server in a grid
 * and shows the selected row's command text in the lower pane. Two toolbar toggles choose the
 * object type, and the status filter, server name and login fields feed a connection string that
 * is built again for every query. Every refresh path saves settings first and then re-queries.
 * Reads go through Query and QuerySet, which report any exception in a message box and return
 * null. An isUpdating flag stops row events from running detail queries while the grid is rebound,
 * and a timer created on first use repeats refreshes.
 */
namespace SQLMon
{
    #region using directives

    using System;
    using System.Data;
    using System.Data.Sql;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Forms;
    using Norretor.SQLMon;

    #endregion

    public partial class Monitor : Form
    {
        /// <summary>
        /// Stays null until a numeric interval is first chosen; one instance is reused afterwards,
        /// so the Tick handler is attached only once.
        /// </summary>
        private System.Windows.Forms.Timer tmrRefresh;
        /// <summary>
        /// True only while LoadData rebinds the grid; GetCommand checks it so RowEnter events
        /// raised during binding clear the text pane instead of querying the server.
        /// </summary>
        private bool isUpdating;

        public Monitor()
        {
            InitializeComponent();
            // Lists every Statuses value in declaration order and selects the first, so
            // SelectedItem is never null when LoadData and SaveSettings cast it to Statuses.
            Enum.GetValues(typeof(Statuses)).Cast<Statuses>().ToList().ForEach(s => tcbStatuses.Items.Add(s));
            tcbStatuses.SelectedIndex = 0;
            // "(manual)" fails Int32.TryParse in OnRefreshIntervalsTextChanged and stops the
            // timer; every other entry is a period in seconds.
            tcbRefreshIntervals.Items.AddRange(new object[] { "(manual)", 1, 2, 3, 4, 5, 8, 10, 15, 20, 30, 60, 120, 180, 240 });
            tcbRefreshIntervals.SelectedIndex = 0;
            LoadServers();
            // The designer checks neither toggle, and ObjectType reports Job whenever tbProcesses
            // is unchecked.
            switch (Settings.Instance.ObjectType)
            {
                case ObjectTypes.Process:
                    tbProcesses.Checked = true;
                    break;

                case ObjectTypes.Job:
                    tbJobs.Checked = true;
                    break;
            }

            tcbStatuses.SelectedItem = Settings.Instance.State;
        }

        /// <summary>
        /// Rebuilds the list from saved entries and selects LastServer only when IndexOf finds it,
        /// which compares strings case-sensitively; selecting raises SelectedIndexChanged, which
        /// fills in the saved user and password.
        /// </summary>
        private void LoadServers()
        {
            tcbServers.Items.Clear();
            tcbServers.Items.AddRange(Settings.Instance.Servers.Select(p => p.Server).ToArray());
            if ((Settings.Instance.LastServer != null) && (tcbServers.Items.IndexOf(Settings.Instance.LastServer) != -1))
            {
                tcbServers.SelectedItem = Settings.Instance.LastServer;
            }
        }

        private void OnRefreshClick(object sender, EventArgs e)
        {
            RefreshData();
        }

        /// <summary>
        /// The Refresh button, F5 and the timer all come here; settings are saved before the query,
        /// so they persist even when the query fails.
        /// </summary>
        private void RefreshData()
        {
            SaveSettings();
            LoadData();
        }

        private void LoadData()
        {
            // Set before DataSource is replaced, because rebinding raises RowEnter for the new
            // rows.
            isUpdating = true;
            using (var conn = NewConnection)
            {
                String SQL = String.Empty;
                switch (ObjectType)
                {
                    case ObjectTypes.Process:
                        var where = String.Empty;
                        // All adds no filter; any other value appends " WHERE  status = '<enum
                        // name>'", so a filter only matches rows whose server-side status text
                        // equals the enum member's name.
                        var s = (Statuses)tcbStatuses.SelectedItem;
                        if (s != Statuses.All)
                        {
                            where = " status = '" + s.ToString() + "'";
                        }

                        if (!String.IsNullOrEmpty(where))
                        {
                            where = " WHERE " + where;
                        }

                        // Columns are aliased to the names the grid columns bind to through
                        // DataPropertyName, such as spid, hostname and last_batch_begin; the join
                        // keeps only sessions that have a connection row.
                        SQL = @"SELECT s.session_id AS spid, s.login_time, s.host_name AS hostname, s.host_process_id AS hostprocess, s.login_name AS loginname, s.reads + s.writes AS physical_io, s.cpu_time AS cpu, s.program_name, 0 AS dbid, s.last_request_start_time AS last_batch_begin, s.last_request_end_time AS last_batch_end, s.status FROM sys.dm_exec_sessions s JOIN sys.dm_exec_connections c ON s.session_id = c.session_id" + where;
                        break;

                    case ObjectTypes.Job:
                        // Gives jobs the same alias set, with NULL or 0 in the unused columns, so
                        // the same grid columns bind: job_id lands in column 0 (spid) and the job
                        // name in column 10 (program_name), which OnKillClick reads.
                        SQL = @"SELECT job_id AS spid, name AS program_name, 0 AS dbid, 0 AS cpu, 0 AS physical_io, NULL AS login_time, NULL AS last_batch_begin, NULL AS last_batch_end, NULL AS status, NULL AS hostname, NULL AS hostprocess, NULL AS cmd, NULL AS loginname FROM msdb.dbo.sysjobs";
                        break;

                    default:
                        break;
                }

                // Query returns null on failure, and a null DataSource empties the grid.
                var dt = Query(SQL);
                // Keeps only the designer's columns, so extra query columns stay hidden.
                dgvProcesses.AutoGenerateColumns = false;
                dgvProcesses.DataSource = dt;
                conn.Close();
            }

            isUpdating = false;
            // RowEnter was suppressed during binding, so the first row's command is loaded here.
            if (dgvProcesses.Rows.Count > 0)
            {
                GetCommand(0, 0);
            }
        }

        /// <summary>
        /// Builds a new connection from the toolbar text on every access, with SQL Server
        /// authentication from the user and password boxes; the caller owns and disposes it.
        /// </summary>
        private SqlConnection NewConnection
        {
            get
            {
                var csb = new SqlConnectionStringBuilder();
                csb.ApplicationName = Settings.Title;
                csb.DataSource = tcbServers.Text;
                csb.UserID = ttbUserName.Text;
                csb.Password = ttbPassword.Text;
                return new SqlConnection(csb.ConnectionString);
            }
        }

        /// <summary>
        /// Returns the first table, or null when QuerySet failed or returned no tables.
        /// </summary>
        private DataTable Query(String SQL)
        {
            DataSet ds = QuerySet(SQL);
            if ((ds != null) && (ds.Tables.Count > 0))
            {
                return ds.Tables[0];
            }

            return null;
        }

        /// <summary>
        /// Builds a new array on each access with the Refresh and Kill buttons, the items handed to
        /// DisposableState around server calls.
        /// </summary>
        private ToolStripItem[] Commands
        {
            get
            {
                return new ToolStripItem[] { tbRefresh, tbKill };
            }
        }

        /// <summary>
        /// SqlDataAdapter.Fill opens a closed connection itself and closes it again. Any exception
        /// is shown to the user and turned into a null result, so every caller must handle null.
        /// </summary>
        private DataSet QuerySet(String SQL)
        {
            using (new DisposableState(this, Commands))
            {
                try
                {
                    using (var conn = NewConnection)
                    {
                        var cmd = new SqlCommand(SQL, conn);
                        var adapter = new SqlDataAdapter(cmd);
                        var ds = new DataSet();
                        adapter.Fill(ds);
                        conn.Close();
                        return ds;
                    }
                }
                catch (Exception ex)
                {
                    ShowMessage(ex.ToString());
                    return null;
                }
            }
        }

        private void ShowMessage(String Message)
        {
            MessageBox.Show(this, Message, Settings.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void OnProcessesRowEnter(object sender, DataGridViewCellEventArgs e)
        {
            GetCommand(e.RowIndex, e.ColumnIndex);
        }

        /// <summary>
        /// Reads column 0 of the row (a session id or a job id); negative indices, which come from
        /// header events, skip the lookup. The text pane is always overwritten and ends up empty
        /// when nothing is found.
        /// </summary>
        private void GetCommand(Int32 RowIndex, Int32 ColumnIndex)
        {
            String cmd = String.Empty;
            if (!isUpdating)
            {
                if ((ColumnIndex >= 0) && (RowIndex >= 0))
                {
                    var value = dgvProcesses.Rows[RowIndex].Cells[0].Value;
                    if (value != null)
                    {
                        String Id = value.ToString();
                        switch (ObjectType)
                        {
                            case ObjectTypes.Process:
                                Int32 sessionId;
                                // Non-numeric ids skip the query; in DBCC INPUTBUFFER output the
                                // third column holds the batch text.
                                var inputBuffer = Int32.TryParse(Id, out sessionId) ? Query("dbcc INPUTBUFFER(" + sessionId + ")") : null;
                                cmd = ((inputBuffer != null) && (inputBuffer.Rows.Count > 0)) ? inputBuffer.Rows[0][2] as String : String.Empty;
                                break;

                            case ObjectTypes.Job:
                                // Single quotes are doubled so the id stays one string literal.
                                // sp_help_job returns the job summary in table 0 and its steps in
                                // table 1, and at least four result tables are required before
                                // either is read.
                                var ds = QuerySet("exec msdb.dbo.sp_help_job '" + Id.Replace("'", "''") + "'");
                                if ((ds != null) && (ds.Tables.Count >= 4))
                                {
                                    // The step text looks like "2 (Backup)": cutting at the
                                    // parenthesis leaves "2 ", which Convert.ToInt32 accepts
                                    // despite the trailing space, giving row index 1.
                                    var stepInfo = ds.Tables[0].Rows[0]["current_execution_step"].ToString();
                                    var parenIndex = stepInfo.IndexOf("(");
                                    if (parenIndex != -1)
                                    {
                                        stepInfo = stepInfo.Substring(0, parenIndex);
                                    }

                                    Int32 step = Convert.ToInt32(stepInfo);
                                    // Step numbers count from 1 and an idle job's is 0, which shows the
                                    // first step. Numbers past the steps table leave the text empty.
                                    step = Math.Max(step - 1, 0);
                                    if (step < ds.Tables[1].Rows.Count)
                                    {
                                        // The subsystem name goes first as a SQL comment line,
                                        // followed by a blank line and the step's command.
                                        cmd = "--" + ds.Tables[1].Rows[step]["subsystem"].ToString() + "\r\n\r\n" + ds.Tables[1].Rows[step]["command"].ToString();
                                    }
                                }

                                break;
                        }
                    }
                }
            }

            rtbSQL.Text = cmd;
        }

        private void OnProcessesCellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            CopyText(e.RowIndex, e.ColumnIndex);
        }

        /// <summary>
        /// Empty values are skipped because Clipboard.SetText throws on an empty string.
        /// </summary>
        private void CopyText(Int32 RowIndex, Int32 ColumnIndex)
        {
            if ((RowIndex >= 0) && (ColumnIndex >= 0))
            {
                var value = dgvProcesses.Rows[RowIndex].Cells[ColumnIndex].Value;
                if ((value != null) && (!String.IsNullOrEmpty(value.ToString())))
                {
                    Clipboard.SetText(value.ToString());
                }
            }
        }

        /// <summary>
        /// Acts on the row of the first selected cell. Process mode kills the session whose id is
        /// in column 0, and a non-numeric id throws inside the try, where it is shown. Job mode
        /// stops the job named in column 10, passed as a parameter.
        /// </summary>
        private void OnKillClick(object sender, EventArgs e)
        {
            if (dgvProcesses.SelectedCells.Count > 0)
            {
                var row = dgvProcesses.SelectedCells[0].RowIndex;
                if (row >= 0)
                {
                    var value = dgvProcesses.Rows[row].Cells[ObjectType == ObjectTypes.Process ? 0 : 10].Value;
                    if (value != null)
                    {
                        var sid = value.ToString();
                        using (new DisposableState(this, Commands))
                        {
                            try
                            {
                                using (var conn = NewConnection)
                                {
                                    var SQL = ObjectType == ObjectTypes.Process ? "kill " + Convert.ToInt32(sid) : "EXEC msdb.dbo.sp_stop_job @job_name = @jobName";
                                    var cmd = new SqlCommand(SQL, conn);
                                    if (ObjectType != ObjectTypes.Process)
                                    {
                                        cmd.Parameters.AddWithValue("@jobName", sid);
                                    }

                                    // Unlike Fill, ExecuteNonQuery needs the connection already
                                    // open.
                                    conn.Open();
                                    cmd.ExecuteNonQuery();
                                    conn.Close();
                                }

                                // Reloads so the grid shows the state after the kill or stop.
                                LoadData();
                            }
                            catch (Exception ex)
                            {
                                ShowMessage(ex.ToString());
                            }
                        }
                    }
                }
            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            SaveSettings();
        }

        /// <summary>
        /// Finds the saved entry by case-insensitive server name, adding one if none exists, then
        /// stores the current credentials, object type and last server before persisting.
        /// </summary>
        private void SaveSettings()
        {
            Settings.Instance.State = (Statuses)tcbStatuses.SelectedItem;
            var server = tcbServers.Text;
            var si = Settings.Instance.Servers.FirstOrDefault(p => p.Server.ToLower() == server.ToLower());
            if (si == null)
            {
                si = new ServerInfo();
                Settings.Instance.Servers.Add(si);
            }

            si.Server = server;
            si.Password = ttbPassword.Text;
            si.User = ttbUserName.Text;
            Settings.Instance.ObjectType = ObjectType;
            Settings.Instance.LastServer = server;
            Settings.Instance.Save();
        }

        private void OnProcessesClick(object sender, EventArgs e)
        {
            SetObjectType(ObjectTypes.Process);
        }

        private void OnJobsClick(object sender, EventArgs e)
        {
            SetObjectType(ObjectTypes.Job);
        }

        /// <summary>
        /// Derived only from tbProcesses, so if both toggles are off the form is in Job mode.
        /// </summary>
        internal ObjectTypes ObjectType
        {
            get
            {
                return tbProcesses.Checked ? ObjectTypes.Process : ObjectTypes.Job;
            }
        }

        /// <summary>
        /// CheckOnClick has already toggled the clicked button; this clears the other one. Clicking
        /// an already checked button unchecks it and leaves both off. The status filter is enabled
        /// only in Process mode.
        /// </summary>
        private void SetObjectType(ObjectTypes ObjectType)
        {
            switch (ObjectType)
            {
                case ObjectTypes.Process:
                    tbJobs.Checked = false;
                    break;

                case ObjectTypes.Job:
                    tbProcesses.Checked = false;
                    break;
            }

            tcbStatuses.Enabled = ObjectType == ObjectTypes.Process;
        }

        /// <summary>
        /// Matches saved entries case-insensitively; an unknown server leaves the user and password
        /// boxes as they are.
        /// </summary>
        private void OnServersSelectedIndexChanged(object sender, EventArgs e)
        {
            var server = tcbServers.Text;
            var p = Settings.Instance.Servers.FirstOrDefault(p2 => p2.Server.ToLower() == server.ToLower());
            if (p != null)
            {
                ttbPassword.Text = p.Password;
                ttbUserName.Text = p.User;
            }
        }

        /// <summary>
        /// Reaches the form first because the designer sets KeyPreview. Escape selects "(manual)",
        /// which stops the timer through the text-changed handler.
        /// </summary>
        private void OnFormKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.F5:
                    RefreshData();
                    break;

                case Keys.Escape:
                    tcbRefreshIntervals.SelectedIndex = 0;
                    break;
            }
        }

        private void OnProjectHomepageClick(object sender, EventArgs e)
        {
            Process.Start("http://project-homepage.example");
        }

        /// <summary>
        /// Browses the network for instances. New names are added with user "sa" and an empty
        /// password, and existing entries are kept. LastServer is set from the current text so that
        /// LoadServers reselects it.
        /// </summary>
        private void OnServerClick(object sender, EventArgs e)
        {
            using (new DisposableState(this, Commands))
            {
                DataTable dt = SqlDataSourceEnumerator.Instance.GetDataSources();
                // Uses ServerName\InstanceName when InstanceName is present and non-empty, otherwise
                // ServerName. For example, ServerName "DB1" with InstanceName "SQLEXPRESS" yields
                // "DB1\SQLEXPRESS", and with an empty InstanceName yields "DB1".
                var servers = from r in dt.AsEnumerable() select !r.IsNull("InstanceName") && !String.IsNullOrEmpty(r["InstanceName"].ToString()) ? r["ServerName"].ToString() + "\\" + r["InstanceName"].ToString() : r["ServerName"].ToString();
                servers.ToList().ForEach(s =>
                    {
                        if (Settings.Instance.Servers.Where(v => v.Server.ToLower() == s.ToLower()).Count() == 0)
                        {
                            Settings.Instance.Servers.Add(new ServerInfo { Server = s, User = "sa", Password = String.Empty });
                        }
                    });
                Settings.Instance.LastServer = tcbServers.Text;
                LoadServers();
            }
        }

        /// <summary>
        /// The combo box is editable, so typed text is parsed as well; for example, 240 gives an
        /// interval of 240000 ms, and any non-integer text disables the timer.
        /// </summary>
        private void OnRefreshIntervalsTextChanged(object sender, EventArgs e)
        {
            int seconds;
            if (Int32.TryParse(tcbRefreshIntervals.Text, out seconds))
            {
                if (tmrRefresh == null)
                {
                    tmrRefresh = new System.Windows.Forms.Timer();
                    tmrRefresh.Tick += new EventHandler(OnRefreshTick);
                }

                tmrRefresh.Interval = seconds * 1000;
                tmrRefresh.Enabled = true;
            }
            else
            {
                if (tmrRefresh != null)
                {
                    tmrRefresh.Enabled = false;
                }
            }
        }

        private void OnRefreshTick(object sender, EventArgs e)
        {
            RefreshData();
        }
    }
}
