/*
 * Defines the exception type raised for SQLite failures, carrying the SQLite3.Result code with the
 * message; callers create it through the static New factory.
 */
using System;

namespace SQLite
{
    /// <summary>
    /// Represents an Exception coming out of SQLite.
    /// </summary>
    public class SQLiteException : Exception
    {
        public SQLite3.Result Result { get; private set; }

        protected SQLiteException(SQLite3.Result r, string message) : base(message)
        {
            Result = r;
        }

        public static SQLiteException New(SQLite3.Result r, string message)
        {
            return new SQLiteException(r, message);
        }
    }
}
