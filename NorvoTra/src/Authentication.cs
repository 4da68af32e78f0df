using System;
using System.Windows.Forms;

namespace NorvoTra
{
    /// <summary>
    /// Fragt Benutzer und Passwort (z.B. für den Proxy-Server) mit dem Login-Fenster ab
    /// </summary>
    public static class Authentication
    {
        /// <summary>
        /// Titel des Login-Fensters, z.B. "Proxy Server http://proxy:8080"
        /// </summary>
        public static string TARGET_NAME = "";

        /// <summary>
        /// liefert false, wenn der Anwender die Eingabe abbricht
        /// </summary>
        public static bool PromptForPassword(out string user, out string password)
        {
            user = "";
            password = "";
            using (frm_smtp_login login = new frm_smtp_login())
            {
                login.Text = TARGET_NAME;
                if (login.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                user = login.username;
                password = login.password;
            }
            return true;
        }
    }
}
