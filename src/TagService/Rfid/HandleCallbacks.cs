using System.Collections.Generic;

using TagService.Models;

namespace TagService.Rfid
{
    /// <summary>
    /// Обработчик вызова по наличию ридера
    /// </summary>
    /// <param name="isOpen"></param>
    public delegate void IsReaderOpenCallback(bool isOpen);

    /// <summary>
    /// обработчик вызова по чтению RFID-меток
    /// </summary>
    /// <param name="tags"></param>
    public delegate void ReadTagsCallback(List<Tag> tags);

    /// <summary>
    /// обработчик вызова по результату записи DM-15 + анти-кражи на метке
    /// </summary>
    /// <param name="result"></param>
    public delegate void ResultCallback(EasDmWriteResult result);
}
