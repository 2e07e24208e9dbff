namespace TagService.SIP
{
    /// <summary>
    /// Информация о документе
    /// </summary>
    public class BookInfo : ICommand
    {
        /// <summary>
        /// Идентификатор запроса
        /// </summary>
        private const string RequestId = "17";

        /// <summary>
        /// Идентификатор ответа
        /// </summary>
        private const string AnswerId = "18";

        /// <summary>
        /// Id документа
        /// </summary>
        private readonly string _docId;

        /// <summary>
        /// Код ЦБС (библиотеки)
        /// </summary>
        private readonly string _locationCode;

        /// <summary>
        /// Название документа
        /// </summary>
        public string Title;

        public BookInfo(string docId, string locationCode)
        {
            _docId = docId;
            _locationCode = locationCode;
        }

        public string CreateRequest()
        {
            // Item information: transaction date, then AO location, AB item id, an empty AC and
            // the sequence number.
            var request = RequestId + DateConverter.DateToSipFormat(System.DateTime.Now) +
                          "AO" + _locationCode +
                          '|' + "AB" + _docId +
                          '|' + "AC" +
                          '|' + "AY" + SequenceNumber.SeqNumber;

            // CheckSum
            return CheckSum.CheckSumAdd(request);
        }

        public bool ParseResponse(string response)
        {
            if (response.Length < 11 || response.Substring(0, 2) != AnswerId || !CheckSum.IsCheckSumCorrect(response))
            {
                return false;
            }

            Title = StringParser.GetField(response, "AJ");

            return true;
        }
    }
}
