/*
 * Adds a connection subclass that lets callers serialize their use of one SQLite connection, plus
 * a result holder keyed by type.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;

namespace SQLite
{
    /// <summary>
    /// An open connection to a SQLite database.
    /// </summary>
    internal class SQLiteConnectionWithLock : SQLiteConnection
    {
        readonly object _lockPoint = new object();

        public SQLiteConnectionWithLock(SQLiteConnectionString connectionString)
            : base(connectionString.DatabasePath, connectionString.StoreDateTimeAsTicks)
        {
        }

        /// <summary>
        /// Takes the connection's monitor at once and holds it until the returned object is
        /// disposed, so callers wrap their work in a using block; the monitor is reentrant, so the
        /// same thread may nest calls.
        /// </summary>
        public IDisposable Lock()
        {
            return new LockWrapper(_lockPoint);
        }

        class LockWrapper : IDisposable
        {
            object _lockPoint;

            public LockWrapper(object lockPoint)
            {
                _lockPoint = lockPoint;
                Monitor.Enter(_lockPoint);
            }

            /// <summary>
            /// Monitor.Exit must run on the thread that entered, once for each Lock call.
            /// </summary>
            public void Dispose()
            {
                Monitor.Exit(_lockPoint);
            }
        }
    }


    public class CreateTablesResult
    {
        public Dictionary<Type, int> Results { get; private set; }

        /// <summary>
        /// Internal, so only this assembly creates results; the dictionary starts empty.
        /// </summary>
        internal CreateTablesResult()
        {
            Results = new Dictionary<Type, int>();
        }
    }
}
