using System.Collections.Generic;

namespace TagService.SIP
{
    /// <summary>
    /// Инфорация о пользователе
    /// </summary>
    public class UserInfo:ICommand
    {
        /// <summary>
        /// Id запроса
        /// </summary>
        private const string RequestId = "63";

        /// <summary>
        /// Id ответа
        /// </summary>
        private const string AnswerId = "64";

        /// <summary>
        /// Id пользователя
        /// </summary>
        private readonly string _userId;

        /// <summary>
        /// Пин кода пользователя
        /// </summary>
        private readonly string _userPin;

        /// <summary>
        /// Тип выдачи
        /// </summary>
        private readonly UserBooksTypes _type;

        /// <summary>
        /// Ответ
        /// </summary>
        private string _response;

        /// <summary>
        /// Запрос
        /// </summary>
        private string _request;

        /// <summary>
        /// Корректная ли контрольная сумма
        /// </summary>
        private bool _isCheckSumValid;

        /// <summary>
        /// Название пользователя
        /// </summary>
        public string UserName;

        /// <summary>
        /// Пин кода ок
        /// </summary>
        public bool IsPinOk;

        /// <summary>
        /// Категория пользователя
        /// </summary>
        public string UserCategory;

        /// <summary>
        /// EMail
        /// </summary>
        public string EMail;

        /// <summary>
        /// Id книг
        /// </summary>
        public List<string> BookIds = new List<string>();

        /// <summary>
        /// Доступные типы выдачи
        /// </summary>
        public enum UserBooksTypes
        {
            Holds,
            Orders,
            Recommends
        }

        public UserInfo(string userId, string userPin, UserBooksTypes type = UserBooksTypes.Holds)
        {
            _userId = userId;
            _userPin = userPin;
            _type = type;
        }

        public string CreateRequest()
        {
            // Patron information request: language "015" (Russian), then the transaction date,
            // then a 10-character summary. The single 'Y' position picks which item list the
            // server returns.
            _request = RequestId + '0' + "1" + '5' + DateConverter.DateToSipFormat(System.DateTime.Now);

            switch (_type)
            {
                    case UserBooksTypes.Holds:
                    // 'Y' in the third summary position requests the AU item list.
                    _request += "  " + 'Y' + "       ";
                    break;

                case UserBooksTypes.Orders:
                    // 'Y' in the first position requests the AS list.
                    _request += "" + 'Y' + "         ";
                    break;
                    
                case UserBooksTypes.Recommends:
                    // 'Y' in the sixth position requests the CD list.
                    _request += "     " + 'Y' + "    ";
                    break;

                default:
                    _request += "  " + 'Y' + "       ";
                    break;
            }

            // AC is sent empty. AD carries the PIN, and with an empty PIN the field stays present
            // with no value.
            _request += "AO"    +
                        '|'     + "AA" + _userId +
                        '|'     + "AC" +
                        '|'     + "AD" + _userPin +
                        '|'     + "AY" + SequenceNumber.SeqNumber;

          // CheckSum
            _request = CheckSum.CheckSumAdd(_request);

            return _request;
        }


        public bool ParseResponse(string response)
        {
            _response = response;

            _isCheckSumValid = CheckSum.IsCheckSumCorrect(response);

            if (response.Length < 11 || response.Substring(0, 2) != AnswerId || !_isCheckSumValid)
            {
                return false;
            }

            // Fields
            {
                UserName = StringParser.GetField(response, "AE");
                // The PIN flag is read as exactly one character, and only "Y" means valid.
                IsPinOk = StringParser.GetField(response, "CQ", 1) == "Y";
                UserCategory = StringParser.GetField(response, "BF");
                EMail = StringParser.GetField(response, "BE");
                switch (_type)
                {
                    case UserBooksTypes.Holds:
                        while (response.IndexOf("|AU", System.StringComparison.Ordinal) >= 0)
                        {
                            string id = StringParser.GetField(response, "AU");
                            if (!string.IsNullOrEmpty(id))
                            {
                                BookIds.Add(id);
                            }

                            // Cuts the reply just past each "|AU" that GetField read and searches
                            // again, collecting every repeated field. The two letters inside other
                            // values are not matched, and an empty value adds nothing.
                            response = response.Remove(0, (response.IndexOf("|AU", System.StringComparison.Ordinal) + 3));
                        }
                        break;

                    case UserBooksTypes.Orders:
                        while (response.IndexOf("|AS", System.StringComparison.Ordinal) >= 0)
                        {
                            string id = StringParser.GetField(response, "AS");
                            if (!string.IsNullOrEmpty(id))
                            {
                                BookIds.Add(id);
                            }

                            response = response.Remove(0, (response.IndexOf("|AS", System.StringComparison.Ordinal) + 3));
                        }
                        break;

                    case UserBooksTypes.Recommends:
                        while (response.IndexOf("|CD", System.StringComparison.Ordinal) >= 0)
                        {
                            string id = StringParser.GetField(response, "CD");
                            if (!string.IsNullOrEmpty(id))
                            {
                                BookIds.Add(id);
                            }

                            response = response.Remove(0, (response.IndexOf("|CD", System.StringComparison.Ordinal) + 3));
                        }
                        break;
                }
            }

            return true;
        }

        public override string ToString()
        {
         string bookIds = string.Join(", " ,BookIds.ToArray());

         return string.Format("Request : {0} \nResponse : {1} \nCheckSum : {2} \n\nName : {3}\n" +
                              "EMail : {7}\nBooksOnHold: {4}",
                                _request, _response, _isCheckSumValid, UserName, bookIds, null, null, EMail);
        }
    }
}
