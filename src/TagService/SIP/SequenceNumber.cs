namespace TagService.SIP
{
    /// <summary>
    /// Порядковый номер запроса
    /// </summary>
    internal static class SequenceNumber
    {
        /// <summary>
        /// Номер последнего запроса
        /// </summary>
        public static int LastSeqNumber { get; private set; }

        /// <summary>
        /// Возвращает порядковый номер  запроса
        /// </summary>
        public static int SeqNumber
        {
            get
            {
                // Each read bumps the counter, so the value changes every time the property is
                // read. Values cycle 1..9 and then 0, one digit, matching the single-digit AY
                // field. The counter is not thread-safe.
                LastSeqNumber++;

                if (LastSeqNumber >= 10)
                {
                    LastSeqNumber = 0;    
                }

                return LastSeqNumber;
            }
        }
    }
}
