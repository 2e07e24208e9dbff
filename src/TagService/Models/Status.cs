namespace TagService.Models
{
    public class Status
    {
        public Status(string msg, bool withDelay = true)
        {
            Message = msg;
            IsSuccess = withDelay;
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
