using System.Data.SqlClient;

namespace TagService.Utils
{
    /// <summary>
    /// Интерфейс создания процедуры вставки таблицы с последующим выполнением
    /// </summary>
    public interface IDBMultiCmdCreator
    {
        /// <summary>
        /// Создание SqlCommand
        /// </summary>
        /// <param name="con">Активное соединение с БД</param>
        /// <param name="command">Параметр SqlCommand</param>
        void PrepareStoredProc(SqlConnection con, ref SqlCommand command);

        /// <summary>
        /// Заполнение параметров текущего Sql-запроса
        /// </summary>
        /// <param name="cmd">Sql-запрос</param>
        /// <param name="element">Данные</param>
        void ProcParamFill(SqlCommand cmd, object element);
    }
}
