namespace TagService
{
    /// <summary>
    /// Перечень состояний режима исполнения команды. Получение/передача символа.
    /// </summary>
    public enum SendCharState
    {
        /// <summary>
        /// Started means characters from read tags are being sent as keyboard input.
        /// </summary>
        Started, // запущен
        Stopped, // остановлен
    }
}
