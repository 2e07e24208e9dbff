/*
 * Checks that Settings writes every section to config.ini and reads it back, that the database
 * password never appears in the file as plain text, and that a hand-typed plain password and an
 * unparsable port are tolerated on load. Settings reads config.ini from the current directory, so
 * the constructor moves each test into a new temporary folder and Dispose moves back and deletes
 * it. The working directory and Settings.Instance are process-wide, which is why the assembly
 * attribute turns off parallel test runs.
 */
using System;
using System.IO;
using System.Text;
using TagService.Models;
using TagService.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TagService.Tests
{
    /// <summary>
    /// Each test runs in a folder of its own, where Settings finds its config.ini.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the directory from
        /// before the move.
        /// </summary>
        private readonly string _previous = Environment.CurrentDirectory;

        public SettingsTests()
        {
            // A GUID name keeps each test's folder distinct.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        public void Dispose()
        {
            var folder = Environment.CurrentDirectory;
            // Moved back first because Windows will not delete a folder that is the process's
            // current directory.
            Environment.CurrentDirectory = _previous;
            Directory.Delete(folder, true);
        }

        [Fact]
        public void EverySectionIsSavedAndReadBack()
        {
            var saved = new Settings
            {
                AddEnter = false, SendToAllWindows = true, Delimiter = ";", EasMode = EasMode.Off,
                OnlyUniqueReads = false, ReadSN = true, StartInSendKeysMode = true,
                WriteAfterEnter = true, ClearInputsAfterWrite = false, WriteSnAsUid = true,
                UseDb = true, UseSip = true, PlaySound = true,
                DefaultCountry = "RU", DefaultIsil = "RU-1234", DefaultTypeUsage = TypeUsage.UserCard
            };
            saved.ConnectOptions = new ConnectOptions
            {
                Ip = "127.0.0.1", Port = 6001, LocationCode = "LIB", Login = "sip", Password = "sip-pass",
                Encoding = Encoding.GetEncoding("windows-1251"), NeedLogin = false
            };
            saved.DbConnect = new DbConnect { DbName = "Tags", Login = "sa", Password = "db-secret", ServerName = "127.0.0.1,1433" };
            saved.SaveSettings();

            // A fresh Settings reads config.ini in its constructor, which is the read-back being
            // tested.
            var read = new Settings();

            Assert.Equal(new object[] { false, true, ";", EasMode.Off, false, true, true },
                new object[] { read.AddEnter, read.SendToAllWindows, read.Delimiter, read.EasMode, read.OnlyUniqueReads, read.ReadSN, read.StartInSendKeysMode });
            Assert.Equal(new object[] { true, false, true, true, true, true },
                new object[] { read.WriteAfterEnter, read.ClearInputsAfterWrite, read.WriteSnAsUid, read.UseDb, read.UseSip, read.PlaySound });
            Assert.Equal(new object[] { "RU", "RU-1234", TypeUsage.UserCard },
                new object[] { read.DefaultCountry, read.DefaultIsil, read.DefaultTypeUsage });
            var sip = read.ConnectOptions;
            // The encoding is compared by WebName.
            Assert.Equal(new object[] { "127.0.0.1", 6001, "LIB", "sip", "sip-pass", "windows-1251", false },
                new object[] { sip.Ip, sip.Port, sip.LocationCode, sip.Login, sip.Password, sip.Encoding.WebName, sip.NeedLogin });
            var db = read.DbConnect;
            Assert.Equal(new[] { "Tags", "sa", "db-secret", "127.0.0.1,1433" }, new[] { db.DbName, db.Login, db.Password, db.ServerName });
            // The password round-trips through the file but is not stored in it as written.
            Assert.DoesNotContain("db-secret", File.ReadAllText("config.ini"));
        }

        [Fact]
        public void APasswordTypedInPlainTextIsReadAndStoredEncrypted()
        {
            // Lower-case section and key names with spaces around the equals sign, plus a port
            // that is not a number, which is expected to load as 0.
            File.WriteAllText("config.ini", "[db]\r\npassword = typed-by-hand\r\n[SIP2]\r\nPort=x\r\n");

            var settings = new Settings();
            Assert.Equal("typed-by-hand", settings.DbConnect.Password);
            Assert.Equal(0, settings.ConnectOptions.Port);

            // Saving rewrites the password in stored form; a third Settings must still read the
            // original value.
            settings.SaveSettings();
            Assert.DoesNotContain("typed-by-hand", File.ReadAllText("config.ini"));
            Assert.Equal("typed-by-hand", new Settings().DbConnect.Password);
        }
    }
}
