/*
 * Holds a message and a success flag. The constructor marks the status successful unless false is
 * passed for isSuccess.
 */
namespace TagService.Models
{
    public class Status
    {
        public Status(string msg, bool isSuccess = true)
        {
            Message = msg;
            IsSuccess = isSuccess;
        }

        /// <summary>
        /// Состояние ок
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Сообщение состояния
        /// </summary>
        public string Message { get; set; } = "";
    }

}
