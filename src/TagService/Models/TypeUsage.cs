/*
 * Lists numeric usage codes for a tag, each with a display description that repeats its number in
 * parentheses.
 */
using System.ComponentModel;

namespace TagService.Models
{
    /// <summary>
    /// Типы обработки метки
    /// </summary>
    public enum TypeUsage : int
    {
        [Description("Новое поступление (0)")]
        New = 0,
        [Description("Книга (1)")]
        Book = 1,
        [Description("В обработке (2)")]
        Loading = 2,
        /// <summary>
        /// Values jump from 2 to 7.
        /// </summary>
        [Description("Списано (7)")]
        Deleted = 7,
        [Description("Читательский билет (8)")]
        UserCard = 8,
    }
}
