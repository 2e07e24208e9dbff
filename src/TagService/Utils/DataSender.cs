using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;

namespace TagService.Utils
{
    /// <summary>
    /// Фоновый отправитель прочитанных меток в БД
    /// </summary>
    public class DataSender
    {
        /// <summary>
        /// Pause before queued serials that failed to send are tried again.
        /// </summary>
        private const int RetryPeriod = 1000;

        public event SendedEventHandler Sended;
        public delegate void SendedEventHandler(string sn);

        /// <summary>
        /// Серийный номер и код метки к отправке
        /// </summary>
        private readonly AsyncData.AsyncPipe<KeyValuePair<string, string>> _data = new AsyncData.AsyncPipe<KeyValuePair<string, string>>();

        /// <summary>
        /// Создатель процедуры вставки
        /// </summary>
        private readonly IDBMultiCmdCreator _cmdCreator;

        public DataSender(IDBMultiCmdCreator cmdCreator)
        {
            _cmdCreator = cmdCreator;
            // The sending thread starts with the object and has no stop. Being a background
            // thread, it does not keep the process alive.
            new Thread(ThreadWorks) { IsBackground = true }.Start();
        }

        public void Push(string sn, string id)
        {
            _data.Push(new KeyValuePair<string, string>(sn, id));
        }

        private static string ConnectionString()
        {
            var db = Settings.Instance.DbConnect;
            return new SqlConnectionStringBuilder
            {
                DataSource = db.ServerName,
                InitialCatalog = db.DbName,
                UserID = db.Login,
                Password = db.Password
            }.ConnectionString;
        }

        private void ThreadWorks()
        {
            while (true)
            {
                var elements = _data.PopAll();
                var sent = 0;
                try
                {
                    // A new connection is opened on every pass, and the connection string is
                    // rebuilt from Settings each time, so changed DB settings apply from the next
                    // pass.
                    using (var con = new SqlConnection(ConnectionString()))
                    {
                        con.Open();
                        SqlCommand cmd = null;
                        // The command is prepared once per connection and reused for each element,
                        // with only its parameters refilled.
                        _cmdCreator.PrepareStoredProc(con, ref cmd);
                        foreach (var element in elements)
                        {
                            _cmdCreator.ProcParamFill(cmd, element);
                            cmd.ExecuteNonQuery();
                            // The counter goes up before Sended is raised. If a handler throws,
                            // that element is counted as sent and is not queued again; the rest
                            // are.
                            sent++;
                            Sended?.Invoke(element.Key);
                        }
                    }
                }
                catch
                {
                    // What is not sent stays queued and is tried again.
                    _data.PushArray(elements.Skip(sent));
                    // This pause happens only after a failure. Successful passes loop straight
                    // back to the pipe.
                    Thread.Sleep(RetryPeriod);
                }
            }
        }
    }
}
