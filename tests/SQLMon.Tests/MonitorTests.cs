namespace SQLMon.Tests
{
    #region using directives

    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using Norretor.SQLMon;
    using SqlServerStandIn;
    using Xunit;

    #endregion

    /// <summary>
    /// Drives the Monitor form, as Program creates it, against the SQL Server stand-in on a free
    /// loopback port. Settings live in a temporary folder of each test's own.
    /// </summary>
    public class MonitorTests : IDisposable
    {
        private const String NightlyBackup = "1e9a6b52-3c1f-4d8e-9a57-0c2b7f41d001";
        private readonly Server server = new Server("sa", "secret", "jobs.txt");
        private readonly String folder = Path.Combine(Path.GetTempPath(), "SQLMon.Tests." + Guid.NewGuid());
        private readonly String address;
        private Monitor monitor;

        public MonitorTests()
        {
            address = "localhost," + server.Start(0);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            Reload();
        }

        public void Dispose()
        {
            monitor?.Dispose();
            server.Stop();
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void StartShowsTheSavedSettings()
        {
            Reload().Servers.AddRange(new[] { new ServerInfo { Server = "other", User = "bob", Password = "pw" }, new ServerInfo { Server = address, User = "sa", Password = "secret" } });
            Settings.Instance.LastServer = address;
            Settings.Instance.ObjectType = ObjectTypes.Job;
            Settings.Instance.State = Statuses.Sleeping;
            Settings.Instance.Save();
            Reload();
            Open(null);
            Assert.Equal(new Object[] { "other", address }, Item<ToolStripComboBox>("tcbServers").Items.Cast<Object>());
            Assert.Equal(address, Item<ToolStripComboBox>("tcbServers").SelectedItem);
            Assert.Equal("sa", Item<ToolStripTextBox>("ttbUserName").Text);
            Assert.Equal("secret", Item<ToolStripTextBox>("ttbPassword").Text);
            Assert.True(Item<ToolStripButton>("tbJobs").Checked);
            Assert.False(Item<ToolStripButton>("tbProcesses").Checked);
            Assert.Equal(Statuses.Sleeping, Item<ToolStripComboBox>("tcbStatuses").SelectedItem);
        }

        [Fact]
        public void RefreshListsSessionsAndStatusNarrowsThem()
        {
            Open("secret");
            Refresh(Statuses.All);
            Assert.Equal(new[] { "SQLMon" }, Column("program_name"));
            using (Client("Other client"))
            {
                Key(Keys.F5);
                Assert.Equal(new[] { "SQLMon", "Other client" }, Column("program_name"));
                Assert.Equal(new[] { "sa", "sa" }, Column("loginname"));
                Assert.All(Column("hostname"), h => Assert.Equal(Environment.MachineName, h));
                Refresh(Statuses.Sleeping);
                Assert.Equal(new[] { "Other client" }, Column("program_name"));
                Refresh(Statuses.Running);
                Assert.Equal(new[] { "SQLMon" }, Column("program_name"));
            }
        }

        [Fact]
        public void SelectingASessionShowsItsLastStatement()
        {
            Open("secret");
            using (var other = Client("Other client"))
            {
                new SqlCommand("SELECT name FROM msdb.dbo.sysjobs WHERE name = 'none'", other).ExecuteScalar();
                Refresh(Statuses.All);
                Select("Other client");
                Assert.Equal("SELECT name FROM msdb.dbo.sysjobs WHERE name = 'none'", Text);
            }
        }

        [Fact]
        public void KillEndsTheSelectedSession()
        {
            Open("secret");
            using (var other = Client("Other client"))
            {
                Refresh(Statuses.All);
                Select("Other client");
                Click("tbKill");
                Assert.Equal(new[] { "SQLMon" }, Column("program_name"));
                Assert.ThrowsAny<Exception>(() => new SqlCommand("dbcc INPUTBUFFER(51)", other).ExecuteScalar());
            }
        }

        [Fact]
        public void JobsListsTheJobsAndShowsTheCommandOfAStep()
        {
            Open("secret");
            Click("tbJobs");
            Click("tbRefresh");
            Assert.Equal(new[] { "Nightly backup", "Index maintenance", "Export report" }, Column("program_name"));
            Assert.Equal("--TSQL\n\nBACKUP DATABASE Sales TO DISK = N'/var/backups/sales.bak'", Text);
            Select("Export report");
            Assert.Equal("--CmdExec\n\nbcp Sales.dbo.Report out /tmp/report.txt -c -T", Text);
        }

        [Fact]
        public void KillStopsTheSelectedJob()
        {
            Open("secret");
            Click("tbJobs");
            Click("tbRefresh");
            Select("Nightly backup");
            Click("tbKill");
            using (var other = Client("Other client"))
            {
                var step = new SqlCommand("exec msdb.dbo.sp_help_job '" + NightlyBackup + "'", other).ExecuteReader();
                step.Read();
                Assert.Equal("0 (unknown)", step["current_execution_step"]);
            }
        }

        [Fact]
        public void DoubleClickCopiesTheCellAndNothingFromHeadersOrEmptyCells()
        {
            Open("secret");
            Click("tbJobs");
            Click("tbRefresh");
            Clipboard.SetText("before");
            // Mono's grid raises no CellDoubleClick for a header cell, so the form's handler is called as .NET's grid would call it.
            typeof(Monitor).GetMethod("OnProcessesCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(monitor, new Object[] { Grid, new DataGridViewCellEventArgs(10, -1) });
            DoubleClick(0, Grid.Columns["login_time"].Index);
            Assert.Equal("before", Clipboard.GetText());
            DoubleClick(1, 10);
            Assert.Equal("Index maintenance", Clipboard.GetText());
        }

        [Fact]
        public void AnIntervalRefreshesUntilEscape()
        {
            Open("secret");
            Item<ToolStripComboBox>("tcbRefreshIntervals").SelectedItem = 1;
            Assert.True(Wait(() => Grid.Rows.Count == 1, 3000));
            Key(Keys.Escape);
            Assert.Equal("(manual)", Item<ToolStripComboBox>("tcbRefreshIntervals").Text);
            using (Client("Other client"))
            {
                Assert.False(Wait(() => Grid.Rows.Count == 2, 2500));
            }
        }

        [Fact]
        public void ChoosingAStoredServerFillsItsLoginAndRefreshAndCloseSave()
        {
            Reload().Servers.AddRange(new[] { new ServerInfo { Server = address, User = "sa", Password = "secret" }, new ServerInfo { Server = "other", User = "bob", Password = "pw" } });
            Open(null);
            Item<ToolStripComboBox>("tcbServers").SelectedItem = "other";
            Assert.Equal("bob", Item<ToolStripTextBox>("ttbUserName").Text);
            Assert.Equal("pw", Item<ToolStripTextBox>("ttbPassword").Text);
            Item<ToolStripComboBox>("tcbServers").SelectedItem = address;
            Assert.Equal("secret", Item<ToolStripTextBox>("ttbPassword").Text);
            Click("tbJobs");
            Click("tbRefresh");
            Assert.Equal(3, Grid.Rows.Count);
            Assert.Equal(ObjectTypes.Job, Reload().ObjectType);
            Assert.Equal(address, Settings.Instance.LastServer);
            Click("tbProcesses");
            Item<ToolStripComboBox>("tcbStatuses").SelectedItem = Statuses.Running;
            monitor.Close();
            Assert.Equal(ObjectTypes.Process, Reload().ObjectType);
            Assert.Equal(Statuses.Running, Settings.Instance.State);
            Assert.Equal(new[] { address, "other" }, Settings.Instance.Servers.Select(s => s.Server));
        }

        [Fact]
        public void AFailedQueryShowsItsMessageAndEnablesTheToolbarAgain()
        {
            Open("wrong");
            Assert.Contains("Login failed for user 'sa'.", Message(() => Item<ToolStripButton>("tbRefresh").PerformClick()));
            Assert.True(Item<ToolStripButton>("tbRefresh").Enabled && Item<ToolStripButton>("tbKill").Enabled);
        }

        [Fact]
        public void KillShowsTheServersErrorForItsOwnSessionAndAnIdleJob()
        {
            Open("secret");
            Refresh(Statuses.All);
            Select("SQLMon");
            Assert.Contains("Cannot use KILL to kill your own process.", Message(() => Item<ToolStripButton>("tbKill").PerformClick()));
            Click("tbJobs");
            Click("tbRefresh");
            Select("Index maintenance");
            Assert.Contains("refused because the job is not currently running.", Message(() => Item<ToolStripButton>("tbKill").PerformClick()));
        }

        private DataGridView Grid
        {
            get { return (DataGridView)monitor.Controls.Find("dgvProcesses", true)[0]; }
        }

        private String Text
        {
            get { return monitor.Controls.Find("rtbSQL", true)[0].Text.Replace("\r\n", "\n"); }
        }

        private static Settings Reload()
        {
            typeof(Settings).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return Settings.Instance;
        }

        private static Boolean Wait(Func<Boolean> condition, Int32 milliseconds)
        {
            for (var watch = Stopwatch.StartNew(); !condition() && watch.ElapsedMilliseconds < milliseconds; System.Threading.Thread.Sleep(20))
            {
                Application.DoEvents();
            }

            return condition();
        }

        /// <summary>Opens the form; a password other than null points it at the stand-in as sa.</summary>
        private void Open(String password)
        {
            monitor = new Monitor();
            monitor.Show();
            if (password != null)
            {
                Item<ToolStripComboBox>("tcbServers").Text = address;
                Item<ToolStripTextBox>("ttbPassword").Text = password;
            }
        }

        private T Item<T>(String name) where T : ToolStripItem
        {
            return (T)((ToolStrip)monitor.Controls.Find("toolStrip1", true)[0]).Items[name];
        }

        /// <summary>Clicks a toolbar button; a message box that the click shows fails the test.</summary>
        private void Click(String name)
        {
            Assert.Null(Message(() => Item<ToolStripButton>(name).PerformClick()));
        }

        private void Key(Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(monitor, new Object[] { new KeyEventArgs(key) });
        }

        private void Refresh(Statuses status)
        {
            Item<ToolStripComboBox>("tcbStatuses").SelectedItem = status;
            Click("tbRefresh");
        }

        private List<String> Column(String name)
        {
            return Grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[name].Value)).ToList();
        }

        private void Select(String program)
        {
            Grid.CurrentCell = Grid.Rows[Column("program_name").IndexOf(program)].Cells["program_name"];
        }

        private void DoubleClick(Int32 row, Int32 column)
        {
            typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Grid, new Object[] { new DataGridViewCellEventArgs(column, row) });
        }

        /// <summary>Another client: its own session with the stand-in.</summary>
        private SqlConnection Client(String program)
        {
            var connection = new SqlConnection("Data Source=" + address + ";User ID=sa;Password=secret;Pooling=false;Application Name=" + program);
            connection.Open();
            return connection;
        }

        /// <summary>Runs the action, closes the message box that it shows and returns its text.</summary>
        private String Message(Action action)
        {
            String text = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                    {
                        foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                        {
                            text = (String)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                            box.Close();
                        }
                    };
                timer.Start();
                action();
            }

            return text;
        }
    }
}
