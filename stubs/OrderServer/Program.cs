// STAND-IN für den Bestell-Server, an den frmMain.senden_http() die Kanban-Boxen schickt; der echte
// Server ist hier nicht zu haben. Aufruf: mono OrderServer.exe <port> <datei> [<benutzer> <passwort>]
// Nimmt auf http://+:<port>/ (jeder Host-Name, auch über einen Proxy) die Formularfelder username,
// password, custno und boxid[0..n-1] an, hängt jede angenommene Box als Zeile "<custno>;<boxid>" an
// <datei> und antwortet "0:<n> Boxen angenommen", sonst "<code>:<Grund>" (1 Login falsch,
// 2 Kundennummer fehlt, 3 keine Boxen).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace OrderServer
{
    class Program
    {
        static void Main(string[] args)
        {
            string datei = args[1];
            string benutzer = (args.Length > 3) ? args[2] : null;
            string passwort = (args.Length > 3) ? args[3] : null;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("OrderServer wartet auf http://+:" + args[0] + "/ (jeder Host-Name)");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                string body;
                using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    body = sr.ReadToEnd();
                }
                string antwort = bestellen(HttpUtility.ParseQueryString(body), datei, benutzer, passwort);
                Console.WriteLine(antwort);
                byte[] bytes = Encoding.ASCII.GetBytes(antwort);
                ctx.Response.ContentType = "text/plain";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        static string bestellen(NameValueCollection felder, string datei, string benutzer, string passwort)
        {
            if ((benutzer != null) && ((felder["username"] != benutzer) || (felder["password"] != passwort)))
            {
                return "1:Login falsch";
            }
            string custno = felder["custno"];
            if (string.IsNullOrEmpty(custno))
            {
                return "2:Kundennummer fehlt";
            }
            List<string> boxen = new List<string>();
            for (int i = 0; felder["boxid[" + i + "]"] != null; i++)
            {
                boxen.Add(custno + ";" + felder["boxid[" + i + "]"]);
            }
            if (boxen.Count < 1)
            {
                return "3:Keine Boxen";
            }
            File.AppendAllLines(datei, boxen);
            return "0:" + boxen.Count + " Boxen angenommen";
        }
    }
}
