/*
 * Three EAS choices for a view: leave unchanged, set, or reset.
 */
using System.ComponentModel;

namespace TagService.Views
{
    public enum SetEasMode
    {
        [Description("Не изменять")]
        None,
        [Description("Установить")]
        Set,
        [Description("Снять")]
        Reset,
    }
}
