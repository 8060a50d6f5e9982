/*
 * Event arguments that carry a DataTable to event handlers.
 */
using System;
using System.Data;

namespace Norretor.SQLMon
{
    public class DataEventArgs : EventArgs
    {
        /// <summary>
        /// Stays null until a caller assigns it.
        /// </summary>
        public DataTable Data { get; set; }

        public DataEventArgs()
        {
        }

    }
}
