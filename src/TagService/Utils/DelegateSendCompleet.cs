using System.Data.SqlClient;

namespace TagService.Utils
{
    /// <summary>
    /// Делегат для обработки завершения обработки пакета
    /// </summary>
    /// <param name="con">Соединение с БД</param>
    public delegate void DelegateSendCompleet(SqlConnection con);
}
