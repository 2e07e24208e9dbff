using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace TagService.Utils
{
    /// <summary>
    /// Запись прочитанных меток в БД процедурой dbo.AddReadTag (Sql/ReadTags.sql)
    /// </summary>
    public class DbWork : IDBMultiCmdCreator
    {
        /// <summary>
        /// Отправитель; null, пока БД не используется
        /// </summary>
        public static DataSender MainDataSender { get; private set; }

        public DbWork()
        {
            MainDataSender = new DataSender(this);
        }

        /// <summary>
        /// Queues the serial and code of a read tag; the sender writes it in the background.
        /// </summary>
        public void AddNewSn(string sn, string id)
        {
            MainDataSender.Push(sn, id);
        }

        public void PrepareStoredProc(SqlConnection con, ref SqlCommand command)
        {
            command = new SqlCommand("dbo.AddReadTag", con) { CommandType = CommandType.StoredProcedure };
            command.Parameters.Add("@Sn", SqlDbType.NVarChar, 100);
            command.Parameters.Add("@Code", SqlDbType.NVarChar, 100);
        }

        public void ProcParamFill(SqlCommand cmd, object element)
        {
            var snCode = (KeyValuePair<string, string>)element;
            cmd.Parameters["@Sn"].Value = snCode.Key;
            cmd.Parameters["@Code"].Value = snCode.Value;
        }
    }
}
