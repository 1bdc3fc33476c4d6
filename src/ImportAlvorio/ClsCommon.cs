/*
 * Holds shared static settings that any code in the program can read or overwrite; the static
 * constructor sets their starting values before first use.
 */
namespace ImportAlvorio
{
    public static class ClsCommon
    {
        public static int G_IntSoft;
        public static string PubStrShuJuKuMiMa;
        public static string g_StrSuoHao;
        public static bool g_BolRuanJianJS;
        public static string ftpusername;
        public static string ftpPassword;
        /// <summary>
        /// Runs once, before any field is first read, so later assignments elsewhere replace these
        /// values.
        /// </summary>
        static ClsCommon()
        {
            G_IntSoft = 1;
            PubStrShuJuKuMiMa = "<DATABASE_PASSWORD>";
            g_StrSuoHao = string.Empty;
            g_BolRuanJianJS = true;
            ftpusername = "<FTP_USERNAME>";
            ftpPassword = "<FTP_PASSWORD>";
        }
    }
}
