namespace TagService.Utils
{
    /// <summary>
    /// Параметры соединения с БД
    /// </summary>
    public class DbConnect
    {
        public string DbName { get; set; }

        public string Login { get; set; }

        /// <summary>
        /// Пароль в открытом виде; в config.ini хранится зашифрованным
        /// </summary>
        public string Password { get; set; }

        public string ServerName { get; set; }
    }
}
