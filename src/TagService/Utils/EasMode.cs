namespace TagService.Utils
{
    /// <summary>
    /// Режим анти-кражи
    /// </summary>
    public enum EasMode
    {
        /// <summary>
        /// None is zero, so a default EasMode leaves the flag untouched.
        /// </summary>
        None = 0, // по умолчанию (ничего не делать)
        On = 1, // установить
        Off = 2, // снять
    }
}
