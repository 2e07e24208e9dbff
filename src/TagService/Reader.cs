/*
 * Wraps RFID reader number 1 through the Readers calls: a connection check, writing and reading
 * the DM data of tags, setting and querying the EAS flag, and sound feedback. Each Readers call
 * runs under App.ReaderLocker, so calls made through any Reader instance, or by other code that
 * locks that object, never overlap. Methods check IsConnected first and return false or an empty
 * list when the reader is offline. GetSnDms and the EAS methods also swallow exceptions, so a
 * false result cannot tell a failed call apart from a negative answer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TagService.Models;

namespace TagService
{
    public class Reader
    {
        int _readerNo = 1;

       /// <summary>
       /// Connected only when the call itself returns 1 and also reports the reader as online.
       /// </summary>
       public bool IsConnected()
        {
            lock(App.ReaderLocker)
            {
                int online = 0;
                return (Readers.IsReaderOnline(ref online, _readerNo) == 1 && online == 1);
            }
            
        }

        public Reader()
        {
            
        }

       /// <summary>
       /// Serialises TypeUsage's integer value, ComplectNo, ComplectCount, Id, Country and Isil
       /// joined by ';'. For example, TypeUsage value 2, set 1 of 3 and Id 77 starts "2;1;3;77;".
       /// GetSnDms reads the fields back in the same order.
       /// </summary>
       public bool WriteDm(string sn, Dm dm)
        {
            if(!IsConnected())
            {
                return false;
            }
            var snString=new StringBuilder(sn);
            var dmString = new StringBuilder(  ((int)dm.TypeUsage).ToString() + ";"
                                            +dm.ComplectNo.ToString() + ";"
                                            +dm.ComplectCount.ToString() + ";"
                                            +dm.Id + ";"
                                            +dm.Country + ";"
                                            + dm.Isil);
            lock (App.ReaderLocker)
            {
                return Readers.RfidDM15WritePtr(snString, dmString, _readerNo) == 1;
            }
        }

        /// <summary>
        /// The reply is a comma-separated list of records, each a serial number optionally followed
        /// by '=' and ';'-separated fields. When readEas is true, the EAS flag is the first field,
        /// followed by the six DM fields. For example, "A1=1;2;1;3;77;XX;YY" yields Sn A1, Eas
        /// true, ComplectNo 1, ComplectCount 3 and Id 77.
        /// </summary>
        public List<Tag> GetSnDms(bool readEas=true, bool readDm= true)
        {
            List<Tag> tags = new List<Tag>();
            if(!IsConnected())
            {
                return tags;
            }
            try
            {
                // Buffer that the reader call fills; its text is parsed below.
                var res = new StringBuilder(1000);
                int tagsCount = 0;
                lock (App.ReaderLocker)
                {
                    Readers.RfidReadDataByCfgPtr(ref tagsCount, res, _readerNo, readDm ? 1 : 0, readEas ? 1 : 0, -1);
                }
                // When no tags are reported, the buffer is not parsed at all.
                if (tagsCount == 0)
                {
                     return tags;
                }
                foreach (var Sn_record in res.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var record = Sn_record.Split('=');
                    // A record without '=' is a tag with no DM data.
                    if(record.Length==1 && !string.IsNullOrEmpty(record[0]))
                    {
                        tags.Add(new Tag() { Sn = record[0], Dm = null, IsUseDm = false });
                        continue;
                    }
                    var record_components = record[1].Split(';');
                    // Если синтаксис конструкции записи обычного тэга с ДМ-кодом НЕ прошёл
                    if (record_components.Length!=(6+(readEas?1:0)))
                    {
                        // With a wrong field count, the tag is still marked as using DM but has no
                        // Dm; Eas is taken from the first field only when it was requested.
                        var emptyTag = new Tag() { Sn = record[0], Dm = null, IsUseDm = true };
                        if(readEas && record_components.Length>=1)
                        {
                            emptyTag.Eas = (record_components[0] == "1");
                        }
                        else
                        {
                            emptyTag.Eas = null;
                        }
                        tags.Add(emptyTag);

                        continue;
                    }
                    //Если синтаксис конструкции нормальный, проверка на наличие тэгов кроме DM15
                    var eas = readEas && record_components[0] == "1";
                    // The offset skips the EAS field, so DM fields are indexed the same way
                    // whether or not EAS was read.
                    int offset = readEas ? 1 : 0;
                    TypeUsage tpe;
                    // When the first DM field does not parse as TypeUsage, the tag added here has
                    // only Sn set.
                    if (!Enum.TryParse<TypeUsage>(record_components[offset], out tpe))
                    {
                        //нет расширения Dm DashBoardApp
                        tags.Add(new Tag() { Sn = record[0], Dm = null });
                        continue;
                    }// тэг c Dm_DashBoardApp
                    // A ComplectNo or ComplectCount that int.Parse rejects makes the record be
                    // skipped with no tag added.
                    try
                    {
                        tags.Add(new Tag()
                        {
                            Sn = record[0],
                            Eas=eas,
                            IsUseDm = true,
                            Dm = new Dm()
                            {
                                ComplectNo = int.Parse(record_components[offset + 1]),
                                ComplectCount = int.Parse(record_components[offset + 2]),
                                Id=record_components[offset + 3].TrimEnd(),
                                TypeUsage=tpe,
                                Country = record_components[offset + 4].TrimEnd(),
                                Isil=record_components[offset +5].TrimEnd()
                            }
                        });
                    }
                    catch
                    {
                        continue;
                    }
                }
                return tags;
            }
            catch(Exception)
            {
                // Any other failure returns the tags parsed up to that point.
                return tags;
            }
        }

        /// <summary>
        /// SetEas and UnsetEas make the same call with flag 1 or 0, and return true only when it
        /// returns 1.
        /// </summary>
        public bool SetEas(string sn)
        {
            try
            {
                if (!IsConnected())
                {
                    return false;
                }
                var SnBuilder = new StringBuilder(sn);
                lock (App.ReaderLocker)
                {
                    return Readers.RfidEASSetPtr(SnBuilder, 1, _readerNo) == 1;
                }
            }
            catch
            {
                return false;
            }
        }

        public bool UnsetEas(string sn)
        {
            try
            {
                if (!IsConnected())
                {
                    return false;
                }
                var SnBuilder = new StringBuilder(sn);
                lock (App.ReaderLocker)
                {
                    return Readers.RfidEASSetPtr(SnBuilder, 0, _readerNo) == 1;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True only when the call returns 1 and the tag's EAS value is 1. Offline, a failed call,
        /// an exception and an unset flag all give false.
        /// </summary>
        public bool GetEas(string sn)
        {
            try
            {
                if (!IsConnected())
                {
                    return false;
                }
                var SnBuilder = new StringBuilder(sn);
                byte easValue = 0;
                int res = 0;
                lock (App.ReaderLocker)
                {
                    res = Readers.RfidEASGetPtr(SnBuilder, ref easValue, _readerNo);
                }
                return res == 1 && easValue == 1;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the other methods, this one neither checks IsConnected nor catches exceptions;
        /// the two outcomes differ only in the arguments passed to ReaderSound.
        /// </summary>
        public void PlaySound(bool isOk)
        {
            lock (App.ReaderLocker)
            {
                if (isOk)
                {
                    Readers.ReaderSound(300, 0, 1, _readerNo);
                }
                else
                {
                    Readers.ReaderSound(100, 0, 3, _readerNo);
                }
            }
        }
    }
}
