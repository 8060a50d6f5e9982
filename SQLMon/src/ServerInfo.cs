namespace SQLMon
{
    using System;

    /// <summary>
    /// A stored server with the SQL login used for it.
    /// </summary>
    public class ServerInfo
    {
        public String Server { get; set; }

        public String User { get; set; }

        public String Password { get; set; }
    }
}
