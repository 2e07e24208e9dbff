using System.Text;

namespace TagService.Utils
{
    /// <summary>
    /// Параметры соединения с SIP2-сервером
    /// </summary>
    public class ConnectOptions
    {
        public string Ip { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Код ЦБС (библиотеки)
        /// </summary>
        public string LocationCode { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Кодировка сообщений
        /// </summary>
        public Encoding Encoding { get; set; }

        /// <summary>
        /// Входить ли на сервер при соединении
        /// </summary>
        public bool NeedLogin { get; set; }
    }
}
