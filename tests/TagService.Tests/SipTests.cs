/*
 * Drives SIP.SIP against Sip2Server.Program.Main, started once per test class by SipServerFixture
 * on a free port with a data file of login, patron and item lines, and checks login, server
 * status, item titles, reader details and each reader's three item lists. Connect writes
 * Settings.Instance.ConnectOptions before constructing SIP.SIP, so a test calls it before
 * SIP.SIP.Connect. The last two tests call DateConverter and BookInfo directly and need no server.
 */
using System.IO;
using System.Linq;
using System.Text;
using TagService.SIP;
using TagService.Utils;
using Xunit;

namespace TagService.Tests
{
    /// <summary>
    /// Starts the SIP2 stand-in once, on a data file of its own.
    /// </summary>
    public class SipServerFixture
    {
        /// <summary>
        /// Read by Connect to point ConnectOptions at this server.
        /// </summary>
        public readonly int Port = StandIn.FreePort();

        public SipServerFixture()
        {
            var data = Path.GetTempFileName();
            // Lines are pipe-separated; the tests read patron fields as id, PIN, name, category,
            // e-mail, then charged, requested and recommended items. R-3's name contains the
            // letters AU, and R-4 has 300 charged items so one reply outgrows a receive buffer.
            // UTF-8 matches the encoding Connect sets.
            File.WriteAllText(data,
                "login|tagservice|secret\n" +
                "patron|R-1|1234|Иванова Мария|Взрослый|ivanova@example.org|B-1,B-2|B-3|B-4\n" +
                "patron|R-2||Petrov Ivan|Student|petrov@example.org|||\n" +
                "patron|R-3||PAUL BEAUMONT|Adult|paul@example.org|B-1||\n" +
                "patron|R-4||Many Books|Adult|many@example.org|" + string.Join(",", Enumerable.Range(1, 300).Select(i => "B-" + i)) + "||\n" +
                "item|B-1|Война и мир\n", Encoding.UTF8);
            StandIn.Start(Sip2Server.Program.Main, Port, data);
        }
    }

    /// <summary>
    /// IClassFixture builds one SipServerFixture for all tests here, so the server starts once.
    /// </summary>
    public class SipTests : IClassFixture<SipServerFixture>
    {
        private readonly SipServerFixture _server;

        public SipTests(SipServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Points the settings at the stand-in, as config.ini's [SIP2] would.
        /// </summary>
        private SIP.SIP Connect(string password, bool needLogin)
        {
            Settings.Instance.ConnectOptions = new ConnectOptions
            {
                Ip = "127.0.0.1", Port = _server.Port, LocationCode = "LIB", Login = "tagservice",
                Password = password, Encoding = Encoding.UTF8, NeedLogin = needLogin
            };
            return new SIP.SIP();
        }

        [Fact]
        public void ConnectingLogsInWhenNeedLoginIsOn()
        {
            Assert.True(Connect("secret", true).Connect());
            Assert.False(Connect("wrong", true).Connect());
            // With NeedLogin off no login is sent, so a wrong password still connects.
            Assert.True(Connect("wrong", false).Connect());
        }

        [Fact]
        public void ServerStatusIsOnline()
        {
            var sip = Connect("secret", true);
            Assert.True(sip.Connect());

            Assert.True(sip.SCStatus().IsOnline);
            Assert.True(sip.IsDbOk);
        }

        [Fact]
        public void TitleOfAnItemAndOfAnUnknownOne()
        {
            var sip = Connect("secret", true);
            sip.Connect();

            Assert.Equal("Война и мир", sip.GetDocInfo("B-1").Title);
            // An unknown item gives an empty title rather than failing.
            Assert.Equal("", sip.GetDocInfo("B-404").Title);
        }

        [Fact]
        public void ReadersNamePinFlagAndEMail()
        {
            var sip = Connect("secret", true);
            sip.Connect();

            var withPin = sip.GetClientName("R-1");
            // R-1 has a PIN in the data and none is passed, so IsPinOk is false; R-2's PIN field
            // is empty, so it is true.
            Assert.Equal(new object[] { "Иванова Мария", false, "Взрослый", "ivanova@example.org" },
                new object[] { withPin.UserName, withPin.IsPinOk, withPin.UserCategory, withPin.EMail });
            var withoutPin = sip.GetClientName("R-2");
            Assert.Equal(new object[] { "Petrov Ivan", true }, new object[] { withoutPin.UserName, withoutPin.IsPinOk });
            // An unknown reader gives an empty name.
            Assert.Equal("", sip.GetClientName("R-404").UserName);
        }

        [Fact]
        public void TheThreeItemListsOfAReader()
        {
            var sip = Connect("secret", true);
            sip.Connect();

            Assert.Equal(new[] { "B-1", "B-2" }, sip.GetClientChargedDocs("R-1"));
            Assert.Equal(new[] { "B-3" }, sip.GetRequestedDocs("R-1"));
            Assert.Equal(new[] { "B-4" }, sip.GetRecomendedDocs("R-1"));
            Assert.Empty(sip.GetClientChargedDocs("R-2"));
            // The letters AU inside the name are not an item field.
            Assert.Equal(new[] { "B-1" }, sip.GetClientChargedDocs("R-3"));
            // A reply longer than one receive buffer comes whole, and the next one after it.
            Assert.Equal(300, sip.GetClientChargedDocs("R-4").Count);
            Assert.Equal("Война и мир", sip.GetDocInfo("B-1").Title);
        }

        [Fact]
        public void DatesAreOnTheTwentyFourHourClock()
        {
            var afternoon = new System.DateTime(2026, 12, 14, 14, 26, 38);
            // The format is eight date digits, four spaces and six time digits, with the hour on
            // the 24-hour clock so 14 stays 14.
            Assert.Equal("20261214    142638", DateConverter.DateToSipFormat(afternoon));
            Assert.Equal(afternoon, DateConverter.SipDateToDate("20261214    142638"));
            // A single space instead of four yields null rather than an exception.
            Assert.Null(DateConverter.SipDateToDate("20261214 142638"));
        }

        [Fact]
        public void AReplyWithAWrongIdBadChecksumOrTooShortIsRefused()
        {
            var valid = new BookInfo("1", "LIB");
            Assert.True(valid.ParseResponse("18030001AB1|AJBook|AY1AZF94B"));
            Assert.Equal("Book", valid.Title);

            // Differs from the valid reply only in its first two characters.
            Assert.False(new BookInfo("1", "LIB").ParseResponse("98030001AB1|AJBook|AY1AZF943"));
            // Differs from the valid reply only in its last character.
            Assert.False(new BookInfo("1", "LIB").ParseResponse("18030001AB1|AJBook|AY1AZF94C"));
            // Too short to carry the expected fields.
            Assert.False(new BookInfo("1", "LIB").ParseResponse("18AZFEFC"));
        }
    }
}
