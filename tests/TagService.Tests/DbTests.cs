/*
 * Runs DbWork end to end against SqlServer.Program.Main, started through StandIn on a free port
 * with a log file, and checks both the log lines and the serials DbWork reports through
 * MainDataSender.Sended. StartDbWork writes Settings.Instance.DbConnect before constructing
 * DbWork, so it has to run before anything else uses DbWork in a test. The second test builds
 * DbWork before any server listens, to show a serial queued during a failed send still arrives
 * later.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TagService.Utils;
using Xunit;

namespace TagService.Tests
{
    public class DbTests
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own port, log file
        /// and list.
        /// </summary>
        private readonly int _port = StandIn.FreePort();
        private readonly string _log = Path.GetTempFileName();
        private readonly List<string> _sended = new List<string>();

        /// <summary>
        /// Points the settings at the port, as config.ini's [DB] would, and starts DbWork as App
        /// does.
        /// </summary>
        private DbWork StartDbWork()
        {
            Settings.Instance.DbConnect = new DbConnect { ServerName = "127.0.0.1," + _port, DbName = "Tags", Login = "sa", Password = "pw" };
            var dbWork = new DbWork();
            // MainDataSender is reached through the type, not the instance.
            DbWork.MainDataSender.Sended += sn => { lock (_sended) _sended.Add(sn); };
            return dbWork;
        }

        /// <summary>
        /// Polls every 50 ms; counting with &gt;= means extra reports still succeed once the
        /// expected count is reached.
        /// </summary>
        private bool WaitForSended(int count, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                lock (_sended)
                    if (_sended.Count >= count)
                        return true;
                Thread.Sleep(50);
            }
            return false;
        }

        [Fact]
        public void ReadSerialsReachTheDatabaseAndAreReported()
        {
            StandIn.Start(SqlServer.Program.Main, _port, _log);
            var dbWork = StartDbWork();

            dbWork.AddNewSn("E004015000000001", "B-1");
            dbWork.AddNewSn("E004015000000002", "Книга-2");

            Assert.True(WaitForSended(2, 10000));
            // Compared in order, so reports must follow the order of the AddNewSn calls.
            Assert.Equal(new[] { "E004015000000001", "E004015000000002" }, _sended);
            // One tab-separated line per stored call is expected, with the non-Latin id passed
            // through unchanged.
            Assert.Equal(new[] { "dbo.AddReadTag\tE004015000000001\tB-1", "dbo.AddReadTag\tE004015000000002\tКнига-2" },
                File.ReadAllLines(_log));
        }

        [Fact]
        public void SerialsQueuedWhileTheServerIsDownArriveOnceItListens()
        {
            var dbWork = StartDbWork();
            // No server is listening yet.
            dbWork.AddNewSn("E004015000000003", "B-3");

            // SqlClient keeps trying to connect for its 15-second timeout, so the first send
            // fails only after that and the serial waits in the queue.
            Assert.False(WaitForSended(1, 17000));

            StandIn.Start(SqlServer.Program.Main, _port, _log);
            // The longer bound leaves time for DbWork to retry after the server starts.
            Assert.True(WaitForSended(1, 30000));
            Assert.Equal(new[] { "E004015000000003" }, _sended);
            Assert.Equal(new[] { "dbo.AddReadTag\tE004015000000003\tB-3" }, File.ReadAllLines(_log));
        }
    }
}
