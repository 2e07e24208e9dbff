using System.ComponentModel;

namespace TagService.Views
{
    /// <summary>
    /// Set and Reset map to On and Off of EasMode, but their numbers differ.
    /// </summary>
    public enum SetEasMode
    {
        [Description("Не изменять")]
        None,
        [System.ComponentModel.Description("Установить")]
        Set,
        [System.ComponentModel.Description("Снять")]
        Reset,
    }
}
