namespace TagService
{
    /// <summary>
    /// Перечень режимов конвертации
    /// </summary>
    public enum ConversionMode
    {
        /// <summary>
        /// Read pulls tag data, Write stores item data and usage type.
        /// </summary>
        Read, // чтение
        Write, // запись
        /// <summary>
        /// AfiEas only sets or clears the anti-theft flag.
        /// </summary>
        AfiEas, // анти-кражи (установить/снять)
    }
}
