namespace TagService
{
    /// <summary>
    /// Перечень режимов работы
    /// </summary>
    public enum WorkMode
    {
        /// <summary>
        /// Conversion reads or writes tags; SendChar types read codes instead.
        /// </summary>
        Conversion, // режим конвертации
        SendChar, // режим "клавиатура"
    }
}
