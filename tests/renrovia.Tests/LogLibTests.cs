/*
 * Tests LogHelper's record format by running it in a fresh temporary working folder, because its
 * file path is relative to the current directory. The constructor gives the shared instance from
 * GetInstance a user name and an enterprise code; the user name becomes the user folder and the
 * code becomes the sixth field of an operation record. Records are lines whose fields are
 * separated by &#&, and the tests split on that string and check each position. Dispose restores
 * the old working folder before it deletes the temporary one.
 */
using System;
using System.IO;
using LogLib;
using Xunit;

namespace renrovia.Tests
{
    public class LogLibTests : IDisposable
    {
        private readonly string oldFolder = Directory.GetCurrentDirectory();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "loglib" + Guid.NewGuid().ToString("N"));
        private readonly LogHelper log = LogHelper.GetInstance();

        public LogLibTests()
        {
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            log.CurUserName = "u1";
            log.CurEnterCode = "E01";
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldFolder);
            Directory.Delete(folder, true);
        }

        // LogHelper names its file "logs\user\biztype\biztype.txt" relative to the working folder:
        // on Windows that needs the folders, elsewhere it is one file name.
        private string[] ReadRecords(int biztype)
        {
            // Backslashes are kept literal, so the same string names the nested file on Windows
            // and a single flat file name elsewhere.
            string path = string.Format("logs\\u1\\{0}\\{0}.txt", biztype);
            // The folders are created on every platform so that LogHelper's write on Windows finds
            // them; elsewhere they go unused.
            Directory.CreateDirectory(Path.Combine("logs", "u1", biztype.ToString()));
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        [Fact]
        public void OperationInfo_WritesFieldsInOrder()
        {
            // The first call only prepares the folders before anything is logged.
            ReadRecords(5);
            log.OperationInfo(5, "login", 1, "LoginPage", "MainPage", 120);
            log.OperationInfo(5, "logout", 0, "MainPage", "LoginPage");

            string[] lines = ReadRecords(5);
            Assert.Equal(2, lines.Length);
            // Expected layout: bizinfo, biztype, time cost, a positive number, a timestamp, the
            // enterprise code, the four text and number arguments, and a trailing empty field,
            // giving 11 fields.
            string[] f = lines[0].Split("&#&");
            Assert.Equal(11, f.Length);
            Assert.Equal(new[] { "bizinfo", "5", "120" }, f[..3]);
            Assert.True(long.Parse(f[3]) > 0);
            Assert.True(DateTime.TryParseExact(f[4], "yyyy-MM-dd hh:mm:ss fff", null, System.Globalization.DateTimeStyles.None, out _));
            Assert.Equal(new[] { "E01", "login", "1", "LoginPage", "MainPage", "" }, f[5..]);
            // Without a time cost that field stays empty.
            Assert.Equal("", lines[1].Split("&#&")[2]);
        }

        [Fact]
        public void Error_WritesExceptionRecordWithDelimiterEscaped()
        {
            ReadRecords(2);
            // Error writes a three-field record with biztype 2, and the message's &#& is
            // percent-encoded as %26%23%26, so the record still splits cleanly.
            log.Error("a&#&b failed");

            Assert.Equal(new[] { "bizinfo&#&2&#&a%26%23%26b failed" }, ReadRecords(2));
        }
    }
}
