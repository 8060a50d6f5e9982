// A stand-in for Microsoft SQL Server, for running and testing SQLMon where no SQL Server can be
// had. It speaks TDS 7.4 (MS-TDS) over TCP without TLS, keeps its sessions and SQL Server Agent
// jobs in memory, and answers only the statements that SQLMon sends.
namespace SqlServerStandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    /// <summary>A connection, which is one session; its columns are those of sys.dm_exec_sessions.</summary>
    public class Session : Dictionary<String, Object>
    {
        public TcpClient Client;
        public String EventType = "Language Event";
        public String Text = String.Empty;
    }

    /// <summary>A job; its columns are those of msdb.dbo.sysjobs.</summary>
    public class Job : Dictionary<String, Object>
    {
        public Int32 Step;
        public List<String[]> Steps = new List<String[]>();
    }

    /// <summary>An error that the client gets as SQL Server's error of that number.</summary>
    public class SqlError : Exception
    {
        public readonly Int32 Number;
        public readonly Byte Class;

        public SqlError(Int32 number, Byte errorClass, String message) : base(message)
        {
            Number = number;
            Class = errorClass;
        }
    }

    public class Server
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+(?<items>.+?)\s+FROM\s+(?<from>[\w.]+)(\s+\w+)?(\s+JOIN\s+[\w.]+\s+\w+\s+ON\s+[\w.]+\s*=\s*[\w.]+)?(\s+WHERE\s+(?<column>[\w.]+)\s*=\s*'(?<value>([^']|'')*)')?\s*$", Options);
        private static readonly Regex Item = new Regex(@"^\s*(?<expression>[\w.]+(\s*\+\s*[\w.]+)*)(\s+AS\s+(?<alias>\w+))?\s*$", Options);
        private static readonly Regex InputBuffer = new Regex(@"^\s*dbcc\s+INPUTBUFFER\s*\(\s*(?<id>\d+)\s*\)\s*$", Options);
        private static readonly Regex HelpJob = new Regex(@"^\s*exec\s+msdb\.dbo\.sp_help_job\s+'(?<id>([^']|'')*)'\s*$", Options);
        private static readonly Regex Kill = new Regex(@"^\s*kill\s+(?<id>\d+)\s*$", Options);
        private static readonly Regex StopJob = new Regex(@"^\s*EXEC\s+msdb\.dbo\.sp_stop_job\s+@job_name\s*=\s*(?<name>@\w+)\s*$", Options);
        private static readonly Dictionary<String, Type> SessionColumns = new Dictionary<String, Type>
        {
            { "session_id", typeof(Int32) }, { "login_time", typeof(DateTime) }, { "host_name", typeof(String) },
            { "host_process_id", typeof(Int32) }, { "login_name", typeof(String) }, { "program_name", typeof(String) },
            { "cpu_time", typeof(Int32) }, { "reads", typeof(Int64) }, { "writes", typeof(Int64) },
            { "last_request_start_time", typeof(DateTime) },
            { "last_request_end_time", typeof(DateTime) }, { "status", typeof(String) },
        };
        private static readonly Dictionary<String, Type> JobColumns = new Dictionary<String, Type> { { "job_id", typeof(Guid) }, { "name", typeof(String) } };

        private readonly String user;
        private readonly String password;
        private readonly List<Job> jobs = new List<Job>();
        private readonly SortedDictionary<Int32, Session> sessions = new SortedDictionary<Int32, Session>();
        private Int32 lastId = 50;
        private TcpListener listener;

        /// <summary>Jobs are read from lines "job|id|name|running step" and "step|name|subsystem|command".</summary>
        public Server(String user, String password, String jobsFile)
        {
            this.user = user;
            this.password = password;
            foreach (var fields in (jobsFile == null ? new String[0] : File.ReadAllLines(jobsFile)).Select(l => l.Split('|')))
            {
                if (fields[0] == "job")
                {
                    jobs.Add(new Job { { "job_id", Guid.Parse(fields[1]) }, { "name", fields[2] } });
                    jobs.Last().Step = Int32.Parse(fields[3]);
                }
                else if (fields[0] == "step")
                {
                    jobs.Last().Steps.Add(fields.Skip(1).ToArray());
                }
            }
        }

        public static void Main(String[] args)
        {
            var options = new Dictionary<String, String> { { "--port", "1433" }, { "--user", "sa" }, { "--password", String.Empty }, { "--jobs", null } };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }

            var server = new Server(options["--user"], options["--password"], options["--jobs"]);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Start(Int32.Parse(options["--port"])));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on 127.0.0.1 at the port (0: any free one) and returns the port.</summary>
        public Int32 Start(Int32 port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var client = listener.AcceptTcpClient();
                            new Thread(() => Serve(client)) { IsBackground = true }.Start();
                        }
                    }
                    catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                    {
                        // Stop closed the listener.
                    }
                }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener.Stop();
            lock (sessions)
            {
                sessions.Values.ToList().ForEach(s => s.Client.Close());
            }
        }

        private void Serve(TcpClient client)
        {
            Session session = null;
            var stream = client.GetStream();
            var packetSize = 4096;
            try
            {
                for (Byte[] message; (message = Read(stream, out var type)) != null;)
                {
                    var reply = new Tds();
                    if (type == 0x12)
                    {
                        // PRELOGIN: version 16.0, encryption not supported, instance matched, no MARS.
                        reply.Write(new Byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2, 0, 0 });
                    }
                    else if (type == 0x10)
                    {
                        session = Login(message, client, reply, out packetSize);
                    }
                    else if (session != null && (type == 0x01 || type == 0x03))
                    {
                        Request(session, type, message, reply);
                    }
                    else
                    {
                        break;
                    }

                    Send(stream, reply.Bytes, packetSize, session == null ? 0 : (Int32)session["session_id"]);
                    if (session == null && type == 0x10)
                    {
                        break;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            finally
            {
                lock (sessions)
                {
                    if (session != null)
                    {
                        sessions.Remove((Int32)session["session_id"]);
                    }
                }

                client.Close();
            }
        }

        private static Byte[] Read(Stream stream, out Int32 type)
        {
            var message = new MemoryStream();
            var header = new Byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header))
                {
                    return null;
                }

                type = header[0];
                var data = new Byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(stream, data))
                {
                    return null;
                }

                message.Write(data, 0, data.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static Boolean ReadFully(Stream stream, Byte[] buffer)
        {
            for (int at = 0, n; at < buffer.Length; at += n)
            {
                if ((n = stream.Read(buffer, at, buffer.Length - at)) == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Sends a tabular result in packets of at most the packet size, the last marked end of message.</summary>
        private static void Send(Stream stream, Byte[] data, Int32 packetSize, Int32 spid)
        {
            Byte id = 1;
            var at = 0;
            do
            {
                var n = Math.Min(packetSize - 8, data.Length - at);
                var length = n + 8;
                stream.Write(new Byte[] { 0x04, (Byte)(at + n == data.Length ? 1 : 0), (Byte)(length >> 8), (Byte)length, (Byte)(spid >> 8), (Byte)spid, id++, 0 }, 0, 8);
                stream.Write(data, at, n);
                at += n;
            }
            while (at < data.Length);
        }

        private Session Login(Byte[] m, TcpClient client, Tds reply, out Int32 packetSize)
        {
            Func<Int32, String> field = at => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            packetSize = BitConverter.ToInt32(m, 8);
            var name = field(40);
            // The password's bytes are sent with their nibbles swapped and XORed with 0xA5.
            var scrambled = m.Skip(BitConverter.ToUInt16(m, 44)).Take(BitConverter.ToUInt16(m, 46) * 2);
            var given = Encoding.Unicode.GetString(scrambled.Select(b => (Byte)(((b ^ 0xA5) << 4) | ((b ^ 0xA5) >> 4))).ToArray());
            if (name != user || given != password)
            {
                reply.Error(new SqlError(18456, 14, "Login failed for user '" + name + "'."));
                reply.Done(0xFD, 0x02, 0);
                return null;
            }

            var now = DateTime.Now;
            var session = new Session
            {
                { "login_time", now }, { "host_name", field(36) }, { "host_process_id", BitConverter.ToInt32(m, 16) },
                { "login_name", name }, { "program_name", field(48) }, { "cpu_time", 0 },
                // Everything is kept in memory, so no session reads or writes a disk.
                { "reads", 0L }, { "writes", 0L },
                { "last_request_start_time", now }, { "last_request_end_time", now }, { "status", "sleeping" },
            };
            session.Client = client;
            lock (sessions)
            {
                session["session_id"] = ++lastId;
                sessions.Add(lastId, session);
            }

            reply.EnvChange(1, "master");
            reply.Token(0xE3, t => t.Write(new Byte[] { 7, 5 }.Concat(Tds.Collation).Concat(new Byte[] { 0 }).ToArray()));
            reply.EnvChange(4, packetSize.ToString());
            reply.Token(0xAD, t =>
                {
                    t.Write(new Byte[] { 1, 0x74, 0, 0, 4 });
                    t.BVarChar("SQL Server stand-in");
                    t.Write(new Byte[] { 16, 0, 0, 0 });
                });
            reply.Done(0xFD, 0, 0);
            return session;
        }

        /// <summary>
        /// Runs a SQL batch, or an RPC call of sp_executesql (ProcID 10) whose first parameter is the
        /// statement and whose named parameters are NVARCHAR values.
        /// </summary>
        private void Request(Session session, Int32 type, Byte[] m, Tds reply)
        {
            var at = BitConverter.ToInt32(m, 0);
            var parameters = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            String text = null;
            if (type == 0x01)
            {
                text = Encoding.Unicode.GetString(m, at, m.Length - at);
            }
            else if (BitConverter.ToUInt16(m, at) == 0xFFFF && BitConverter.ToUInt16(m, at + 2) == 10)
            {
                for (at += 6; at < m.Length && m[at + m[at] * 2 + 2] == 0xE7;)
                {
                    var name = Encoding.Unicode.GetString(m, at + 1, m[at] * 2);
                    at += m[at] * 2 + 12;
                    var length = BitConverter.ToUInt16(m, at - 2);
                    var value = length == 0xFFFF ? null : Encoding.Unicode.GetString(m, at, length);
                    at += length == 0xFFFF ? 0 : length;
                    text = text ?? value;
                    parameters[name] = value;
                }
            }

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            lock (sessions)
            {
                session["status"] = "running";
                session["last_request_start_time"] = DateTime.Now;
                session.EventType = type == 0x01 ? "Language Event" : "RPC Event";
                session.Text = text ?? String.Empty;
                UInt16 status = 0;
                try
                {
                    Execute(session, session.Text, parameters, reply);
                }
                catch (SqlError e)
                {
                    reply.Error(e);
                    status = 0x02;
                }

                reply.Done(type == 0x01 ? (Byte)0xFD : (Byte)0xFE, status, 0);

                session["cpu_time"] = (Int32)session["cpu_time"] + (Int32)stopwatch.ElapsedMilliseconds;
                session["last_request_end_time"] = DateTime.Now;
                session["status"] = "sleeping";
            }
        }

        /// <summary>Runs one statement, writes its result sets and returns how many rows they hold.</summary>
        private Int32 Execute(Session session, String text, Dictionary<String, String> parameters, Tds reply)
        {
            Match match;
            if ((match = Select.Match(text)).Success)
            {
                var from = match.Groups["from"].Value.ToLowerInvariant();
                var schema = from == "sys.dm_exec_sessions" ? SessionColumns : from == "msdb.dbo.sysjobs" ? JobColumns : null;
                if (schema == null)
                {
                    throw new SqlError(208, 16, "Invalid object name '" + from + "'.");
                }

                Func<String, String> column = e =>
                    {
                        var name = e.Substring(e.IndexOf('.') + 1).Trim().ToLowerInvariant();
                        return schema.ContainsKey(name) ? name : throw new SqlError(207, 16, "Invalid column name '" + name + "'.");
                    };
                IEnumerable<Dictionary<String, Object>> rows = schema == JobColumns ? jobs : (IEnumerable<Dictionary<String, Object>>)sessions.Values;
                if (match.Groups["column"].Success)
                {
                    var filter = column(match.Groups["column"].Value);
                    var value = match.Groups["value"].Value.Replace("''", "'");
                    rows = rows.Where(r => String.Equals(Convert.ToString(r[filter]), value, StringComparison.OrdinalIgnoreCase));
                }

                var names = new List<String>();
                var types = new List<Type>();
                var values = new List<Func<Dictionary<String, Object>, Object>>();
                foreach (var item in match.Groups["items"].Value.Split(',').Select(i => Item.Match(i)))
                {
                    var expression = item.Success ? item.Groups["expression"].Value : throw new SqlError(102, 15, "Incorrect syntax near '" + item.Value.Trim() + "'.");
                    var isNumber = Int32.TryParse(expression, out var number);
                    var terms = expression.Split('+');
                    var name = isNumber || expression.ToUpperInvariant() == "NULL" ? null : column(terms[0]);
                    var added = terms.Skip(1).Select(column).ToList();
                    names.Add(item.Groups["alias"].Success ? item.Groups["alias"].Value : name ?? String.Empty);
                    types.Add(name == null ? typeof(Int32) : schema[name]);
                    values.Add(r => name != null ? added.Aggregate(r[name], (sum, a) => (Int64)sum + (Int64)r[a]) : isNumber ? (Object)number : null);
                }

                return reply.Table(names, types, rows.Select(r => values.Select(v => v(r)).ToArray()).ToList());
            }

            if ((match = InputBuffer.Match(text)).Success)
            {
                var id = Int32.Parse(match.Groups["id"].Value);
                var target = sessions.ContainsKey(id) ? sessions[id] : throw new SqlError(7940, 16, "Invalid SPID " + id + " specified.");
                var info = target.Text.Length > 4000 ? target.Text.Substring(0, 4000) : target.Text;
                return reply.Table(new[] { "EventType", "Parameters", "EventInfo" }, new[] { typeof(String), typeof(Int32), typeof(String) }, new[] { new Object[] { target.EventType, 0, info } });
            }

            if ((match = HelpJob.Match(text)).Success)
            {
                var id = match.Groups["id"].Value.Replace("''", "'");
                var job = jobs.FirstOrDefault(j => Guid.TryParse(id, out var guid) && guid == (Guid)j["job_id"]) ?? throw new SqlError(14262, 16, "The specified @job_id ('" + id + "') does not exist.");
                var step = job.Step == 0 ? "0 (unknown)" : job.Step + " (" + job.Steps[job.Step - 1][0] + ")";
                return reply.Table(new[] { "job_id", "name", "current_execution_step" }, new[] { typeof(Guid), typeof(String), typeof(String) }, new[] { new Object[] { job["job_id"], job["name"], step } })
                    + reply.Table(new[] { "step_id", "step_name", "subsystem", "command" }, new[] { typeof(Int32), typeof(String), typeof(String), typeof(String) }, job.Steps.Select((s, i) => new Object[] { i + 1, s[0], s[1], s[2] }).ToList())
                    + reply.Table(new[] { "schedule_id", "schedule_name" }, new[] { typeof(Int32), typeof(String) }, new Object[0][])
                    + reply.Table(new[] { "server_id", "server_name" }, new[] { typeof(Int32), typeof(String) }, new[] { new Object[] { 0, "(local)" } });
            }

            if ((match = Kill.Match(text)).Success)
            {
                var id = Int32.Parse(match.Groups["id"].Value);
                if (id == (Int32)session["session_id"])
                {
                    throw new SqlError(6104, 16, "Cannot use KILL to kill your own process.");
                }

                var target = sessions.ContainsKey(id) ? sessions[id] : throw new SqlError(6106, 16, "Process ID " + id + " is not an active process ID.");
                sessions.Remove(id);
                target.Client.Close();
                return 0;
            }

            if ((match = StopJob.Match(text)).Success)
            {
                var name = parameters.ContainsKey(match.Groups["name"].Value) ? parameters[match.Groups["name"].Value] : throw new SqlError(137, 15, "Must declare the scalar variable \"" + match.Groups["name"].Value + "\".");
                var job = jobs.FirstOrDefault(j => (String)j["name"] == name) ?? throw new SqlError(14262, 16, "The specified @job_name ('" + name + "') does not exist.");
                if (job.Step == 0)
                {
                    throw new SqlError(22022, 16, "SQLServerAgent Error: Request to stop job " + name + " (from User " + session["login_name"] + ") refused because the job is not currently running.");
                }

                job.Step = 0;
                return 0;
            }

            throw new SqlError(50000, 16, "The SQL Server stand-in does not run this statement: " + text);
        }
    }

    /// <summary>Writes TDS tokens, little-endian, into a buffer.</summary>
    public class Tds : BinaryWriter
    {
        public static readonly Byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public Tds() : base(new MemoryStream(), Encoding.Unicode)
        {
        }

        public Byte[] Bytes
        {
            get { return ((MemoryStream)BaseStream).ToArray(); }
        }

        public void BVarChar(String s)
        {
            Write((Byte)s.Length);
            Write(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>Writes a token whose body is preceded by its length.</summary>
        public void Token(Byte token, Action<Tds> body)
        {
            var inner = new Tds();
            body(inner);
            Write(token);
            Write((UInt16)inner.Bytes.Length);
            Write(inner.Bytes);
        }

        public void EnvChange(Byte type, String value)
        {
            Token(0xE3, t =>
                {
                    t.Write(type);
                    t.BVarChar(value);
                    t.BVarChar(value);
                });
        }

        public void Error(SqlError e)
        {
            Token(0xAA, t =>
                {
                    t.Write(e.Number);
                    t.Write((Byte)1);
                    t.Write(e.Class);
                    t.Write((UInt16)e.Message.Length);
                    t.Write(Encoding.Unicode.GetBytes(e.Message));
                    t.BVarChar(String.Empty);
                    t.BVarChar(String.Empty);
                    t.Write(1);
                });
        }

        public void Done(Byte token, UInt16 status, Int64 rows)
        {
            Write(token);
            Write(status);
            Write((UInt16)0);
            Write(rows);
        }

        /// <summary>
        /// Writes one result set, ended by a DONE that says more follows, and returns its row count.
        /// Int32 and Int64 are INTN, DateTime DATETIMEN, Guid GUIDN and String NVARCHAR(4000).
        /// </summary>
        public Int32 Table(IList<String> names, IList<Type> types, ICollection<Object[]> rows)
        {
            Write((Byte)0x81);
            Write((UInt16)names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                Write(0);
                Write((UInt16)0x0001);
                if (types[i] == typeof(String))
                {
                    Write((Byte)0xE7);
                    Write((UInt16)8000);
                    Write(Collation);
                }
                else
                {
                    Write(types[i] == typeof(Guid) ? (Byte)0x24 : types[i] == typeof(DateTime) ? (Byte)0x6F : (Byte)0x26);
                    Write(Size(types[i]));
                }

                BVarChar(names[i]);
            }

            foreach (var row in rows)
            {
                Write((Byte)0xD1);
                for (int i = 0; i < names.Count; i++)
                {
                    if (types[i] == typeof(String))
                    {
                        var text = row[i] == null ? null : Encoding.Unicode.GetBytes((String)row[i]);
                        Write(text == null ? (UInt16)0xFFFF : (UInt16)text.Length);
                        Write(text ?? new Byte[0]);
                    }
                    else if (row[i] == null)
                    {
                        Write((Byte)0);
                    }
                    else
                    {
                        Write(Size(types[i]));
                        if (row[i] is Int32)
                        {
                            Write((Int32)row[i]);
                        }
                        else if (row[i] is Int64)
                        {
                            Write((Int64)row[i]);
                        }
                        else if (row[i] is Guid)
                        {
                            Write(((Guid)row[i]).ToByteArray());
                        }
                        else
                        {
                            // Days since 1900-01-01, then three-hundredths of a second since midnight.
                            var time = (DateTime)row[i];
                            Write((time.Date - new DateTime(1900, 1, 1)).Days);
                            Write((UInt32)(time.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond));
                        }
                    }
                }
            }

            Done(0xFD, 0x11, rows.Count);
            return rows.Count;
        }

        private static Byte Size(Type type)
        {
            return (Byte)(type == typeof(Guid) ? 16 : type == typeof(Int32) ? 4 : 8);
        }
    }
}
