// Stand-in for the library's SIP2 server, so that TagService's SIP client can be run and tested
// where no real server can be had. It is not the real server: it answers login (93), status
// (99), patron information (63) and item information (17) from a small data file, and asks
// for a resend (96) when a request's checksum is wrong.
//
//   Sip2Server.exe PORT DATAFILE      (listens on 127.0.0.1 only; sample.txt shows the file)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Sip2Server
{
    public static class Program
    {
        private static Encoding _encoding = new UTF8Encoding(false);
        private static string[] _login = { "login", "", "" };
        private static readonly Dictionary<string, string[]> Patrons = new Dictionary<string, string[]>();
        private static readonly Dictionary<string, string[]> Items = new Dictionary<string, string[]>();

        public static void Main(string[] args)
        {
            foreach (var line in File.ReadAllLines(args[1], Encoding.UTF8).Where(l => l.Trim() != "" && !l.StartsWith("#")))
            {
                var parts = line.Split('|');
                switch (parts[0])
                {
                    case "encoding": _encoding = Encoding.GetEncoding(parts[1]); break;
                    case "login": _login = parts; break;
                    case "patron": Patrons[parts[1]] = parts; break;
                    case "item": Items[parts[1]] = parts; break;
                }
            }

            Loopback.Listen("SIP2 stand-in", args[0], Serve);
        }

        /// <summary>
        /// Answers each CR-terminated request of one connection.
        /// </summary>
        private static void Serve(NetworkStream stream)
        {
            var request = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n')
                    continue;
                if (b != '\r')
                {
                    request.Add((byte)b);
                    continue;
                }
                var answer = _encoding.GetBytes(Answer(_encoding.GetString(request.ToArray())) + "\r");
                stream.Write(answer, 0, answer.Length);
                request.Clear();
            }
        }

        private static string Answer(string request)
        {
            var trailer = Regex.Match(request, @"AY(\d)AZ[0-9A-F]{4}$");
            if (!trailer.Success || CheckSum(request.Substring(0, request.Length - 4)) != request.Substring(request.Length - 4))
                return Sign("96");

            var body = request.Substring(0, trailer.Index).TrimEnd('|');
            var sequence = "AY" + trailer.Groups[1].Value;
            var date = DateTime.Now.ToString("yyyyMMdd    HHmmss");
            switch (body.Substring(0, 2))
            {
                case "93":
                {
                    var fields = Fields(body, 4);
                    var ok = fields["CN"] == _login[1] && fields["CO"] == _login[2];
                    return Sign("94" + (ok ? "1" : "0") + sequence);
                }
                case "99":
                    return Sign("98YYYYNN030003" + date + "2.00AO|BXYYYYYYYYYYYYYYYY|" + sequence);
                case "63":
                {
                    var fields = Fields(body, 33);
                    string[] patron;
                    Patrons.TryGetValue(fields["AA"], out patron);
                    // patron|id|pin|name|category|e-mail|AU items|AS items|CD items
                    patron = patron ?? new[] { "patron", fields["AA"], null, "", "", "", "", "", "" };
                    Func<int, string[]> list = i => patron[i].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var summary = body.Substring(23, 10).IndexOf('Y');
                    var code = summary == 2 ? "AU" : summary == 0 ? "AS" : summary == 5 ? "CD" : null;
                    var items = code == null ? new string[0] : list(code == "AU" ? 6 : code == "AS" ? 7 : 8);
                    return Sign("64" + new string(' ', 14) + "001" + date
                                + list(7).Length.ToString("D4") + "0000" + list(6).Length.ToString("D4")
                                + "0000" + "0000" + list(8).Length.ToString("D4")
                                + "AO" + fields["AO"] + "|AA" + fields["AA"] + "|AE" + patron[3]
                                + "|BL" + (patron[2] == null ? "N" : "Y") + "|CQ" + (patron[2] == fields["AD"] ? "Y" : "N")
                                + "|BF" + patron[4] + "|BE" + patron[5] + "|"
                                + string.Concat(items.Select(id => code + id + "|")) + sequence);
                }
                case "17":
                {
                    var fields = Fields(body, 20);
                    string[] item;
                    var known = Items.TryGetValue(fields["AB"], out item);
                    return Sign("18" + (known ? "03" : "01") + "0001" + date
                                + "AB" + fields["AB"] + "|AJ" + (known ? item[2] : "") + "|" + sequence);
                }
                default:
                    return Sign("96");
            }
        }

        /// <summary>
        /// The variable fields after the fixed part, by their two-letter codes; a missing one is "".
        /// </summary>
        private static Dictionary<string, string> Fields(string body, int fixedLength)
        {
            var fields = new Dictionary<string, string> { { "AA", "" }, { "AB", "" }, { "AD", "" }, { "AO", "" }, { "CN", "" }, { "CO", "" } };
            foreach (var field in body.Substring(fixedLength).Split('|').Where(f => f.Length >= 2))
                fields[field.Substring(0, 2)] = field.Substring(2);
            return fields;
        }

        private static string Sign(string message)
        {
            message += "AZ";
            return message + CheckSum(message);
        }

        private static string CheckSum(string message)
        {
            return ((-message.Sum(c => (int)c)) & 0xFFFF).ToString("X4");
        }
    }
}
