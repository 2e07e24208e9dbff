/*
 * Holds the application's settings as one lazily created shared object, filled from config.ini
 * when it is constructed and written back on request. The constructor calls LoadData, which reads
 * each key from its INI section and falls back to a default when the key is missing or unparsable.
 * SaveSettings writes the same keys back, storing booleans as "1"/"0" and enums by name. The DB
 * password is passed through Encryptor when loaded and saved, so the file holds the encrypted
 * form. Only UseDb and UseSip raise PropertyChanged.
 */
using System;
using System.ComponentModel;
using TagService.Models;

namespace TagService.Utils
{
    public class Settings : INotifyPropertyChanged
    {
        #region Singleton

        private static Settings _instance;

        public static Settings Instance
        {
            // The first access creates the instance, and every later access returns that same
            // object. LoadData runs only at creation, so later edits to config.ini are not picked
            // up by Instance.
            get { return _instance ?? (_instance = new Settings()); }
        }

        #endregion

        #region Properties

        public bool AddEnter { get; set; }

        public bool SendToAllWindows { get; set; }

        public string Delimiter { get; set; }

        public bool WriteAfterEnter { get; set; }

        public bool ClearInputsAfterWrite { get; set; }

        public bool WriteSnAsUid { get; set; }

        public bool StartInSendKeysMode { get; set; }


        /// <summary>
        /// Страна записи по умолчанию
        /// </summary>
        public string DefaultCountry { get; set; }

        /// <summary>
        /// Isil записи по умолчанию
        /// </summary>
        public string DefaultIsil { get; set; }

        /// <summary>
        /// Вид записи по умолчанию
        /// </summary>
        public TypeUsage DefaultTypeUsage { get; set; }


        public EasMode EasMode { get; set; }


        public bool OnlyUniqueReads { get; set; }
        

        public bool ReadSN { get; set; }

        private bool _useDb;

        /// <summary>
        /// Unlike the auto-properties, this setter notifies listeners so that bound views can
        /// react. During LoadData the event fires with no subscribers yet, because the object is
        /// still being constructed.
        /// </summary>
        public bool UseDb
        {
            get { return _useDb; }
            set
            {
                _useDb = value;
                OnPropertyChange("UseDb");
            }
        }

        private bool _useSip;

        public bool UseSip
        {
            get { return _useSip; }
            set
            {
                _useSip = value;
                OnPropertyChange("UseSip");
            }
        }

        public bool PlaySound { get; set; }

        public ConnectOptions ConnectOptions { get; set; }

        public DbConnect DbConnect { get; set; }

        #endregion 

        #region ctor

        public Settings()
        {
            // Loading in the constructor means every new Settings starts out already filled from
            // config.ini.
            LoadData();
        }

        #endregion

        #region InotifyMethods

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChange(string property)
        {
            // The null check covers the case where nothing has subscribed, as during construction.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion
        
        #region Methods

        private void LoadData()
        {
            // Read takes (key, section, default), while Write takes (key, value, section), so the
            // argument order differs between the two.
            var ini = new IniFile("config.ini");

            // Only the exact string "1" counts as true, so "true" or "yes" in the file gives
            // false. If the key is missing, the default "1" makes AddEnter true.
            AddEnter = ini.Read("AddEnter", "SendChar", "1") == "1";
            SendToAllWindows = ini.Read("SendToAllWindows", "SendChar", "0") == "1";
            Delimiter = ini.Read("Delimiter", "SendChar", ",");

            EasMode easMode;
            // An unknown name such as "Foo" falls back to EasMode.None. Enum.TryParse also accepts
            // a numeric string such as "7" even if no member has that value, and this overload is
            // case-sensitive.
            EasMode = Enum.TryParse(ini.Read("EasMode", "SendChar", "None"), out easMode) ? easMode : EasMode.None;

            OnlyUniqueReads = ini.Read("OnlyUniqueReads", "SendChar", "1") == "1";
            ReadSN = ini.Read("ReadSN", "SendChar", "0") == "1";

            StartInSendKeysMode = ini.Read("StartInSendKeysMode", "SendChar", "0") == "1";
            WriteAfterEnter = ini.Read("WriteAfterEnter", "Conversion", "0") == "1";
            ClearInputsAfterWrite = ini.Read("ClearInputsAfterWrite", "Conversion", "1") == "1";
            WriteSnAsUid = ini.Read("WriteSnAsUid", "Conversion", "0") == "1";
            UseDb = ini.Read("UseDb", "Conversion", "0") == "1";
            UseSip = ini.Read("UseSip", "Conversion", "0") == "1";
            PlaySound = ini.Read("PlaySound", "Conversion", "0") == "1";

            // A missing key leaves these as empty strings.
            DefaultCountry = ini.Read("Country", "Default", "");
            DefaultIsil = ini.Read("Isil", "Default", "");

            TypeUsage typeUsage;
            DefaultTypeUsage = Enum.TryParse(ini.Read("TypeUsage", "Default", "Book"), out typeUsage) ? typeUsage : TypeUsage.Book;

            var encoding = System.Text.Encoding.UTF8; // кодировка по умолчанию
            try
            {
                // GetEncoding throws for a name it does not recognise; the catch keeps the UTF-8
                // default set above.
                encoding = System.Text.Encoding.GetEncoding(ini.Read("Encoding", "SIP2", "utf-8"));
            }
            catch (Exception)
            {
                // ignored
            }

            int port;
            ConnectOptions = new ConnectOptions
            {
                Ip = ini.Read("IP", "SIP2", "127.0.0.1"),
                Port = int.TryParse(ini.Read("Port", "SIP2", "0"), out port) ? port : 0,
                LocationCode = ini.Read("LocationCode", "SIP2", ""),
                Login = ini.Read("Login", "SIP2", ""),
                Password = ini.Read("Password", "SIP2", ""),
                Encoding = encoding,
                NeedLogin = ini.Read("NeedLogin", "SIP2", "1") == "1"
            };
            DbConnect = new DbConnect
            {
                DbName = ini.Read("DbName", "DB", ""),
                Login = ini.Read("Login", "DB", ""),
                Password = Encryptor.Decrypt(ini.Read("Password", "DB", "")),
                ServerName = ini.Read("ServerName", "DB", "")
            };
        }

        /// <summary>
        /// Nothing saves automatically, so changes persist only when this is called. ConnectOptions
        /// and DbConnect must not be null, since their members are read directly; LoadData always
        /// assigns both.
        /// </summary>
        public void SaveSettings()
        {
            var ini = new IniFile("config.ini");

            ini.Write("AddEnter", (AddEnter ? "1" : "0"), "SendChar");
            ini.Write("SendToAllWindows", (SendToAllWindows ? "1" : "0"), "SendChar");
            ini.Write("Delimiter", Delimiter, "SendChar");
            ini.Write("EasMode", EasMode.ToString(), "SendChar");
            ini.Write("OnlyUniqueReads", (OnlyUniqueReads ? "1" : "0"), "SendChar");
            ini.Write("ReadSN", (ReadSN ? "1" : "0"), "SendChar");
            ini.Write("StartInSendKeysMode", (StartInSendKeysMode ? "1" : "0"), "SendChar");
            ini.Write("WriteAfterEnter", (WriteAfterEnter ? "1" : "0"), "Conversion");
            ini.Write("ClearInputsAfterWrite", (ClearInputsAfterWrite ? "1" : "0"), "Conversion");
            ini.Write("WriteSnAsUid", (WriteSnAsUid ? "1" : "0"), "Conversion");
            ini.Write("UseDb", (UseDb ? "1" : "0"), "Conversion");
            ini.Write("UseSip", (UseSip ? "1" : "0"), "Conversion");
            ini.Write("PlaySound", (PlaySound ? "1" : "0"), "Conversion");
            ini.Write("Country", DefaultCountry, "Default");
            ini.Write("Isil", DefaultIsil, "Default");
            ini.Write("TypeUsage", DefaultTypeUsage.ToString(), "Default");
            ini.Write("Ip", ConnectOptions.Ip, "SIP2");
            ini.Write("Port", ConnectOptions.Port.ToString(), "SIP2");
            ini.Write("LocationCode", ConnectOptions.LocationCode, "SIP2");
            // "Login" and "Password" appear in both the SIP2 and DB sections, and only the section
            // argument keeps them apart.
            ini.Write("Login", ConnectOptions.Login, "SIP2");
            ini.Write("Password", ConnectOptions.Password, "SIP2");
            ini.Write("NeedLogin", (ConnectOptions.NeedLogin ? "1" : "0"), "SIP2");
            // WebName gives a name such as "utf-8", the same form GetEncoding accepts when
            // LoadData reads it back.
            ini.Write("Encoding", ConnectOptions.Encoding.WebName, "SIP2");
            ini.Write("DbName", DbConnect.DbName, "DB");
            ini.Write("ServerName", DbConnect.ServerName, "DB");
            ini.Write("Login", DbConnect.Login, "DB");
            // Encrypting here mirrors the Decrypt call in LoadData, so the value survives a
            // save-then-load round trip.
            ini.Write("Password", Encryptor.Encrypt(DbConnect.Password), "DB");
        }

        #endregion
    }
}
