/*
 * Per-assembly text lookup. MultiLanguageManager.GetInstance(name) returns one LanguageManager per
 * name; it reads "<exe folder>\Language\<name>.txt" (UTF-8 lines "key=text") when that file is
 * present, and GetValueOrDefault gives the caller's default text for every key the file lacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace SysaLix.MultiLanguage
{
    /// <summary>
    /// Builds each name's text table once and serves every later lookup from memory, so a language
    /// file edited while the program runs is not seen by a name already loaded. The lock in
    /// GetInstance makes threads asking for a new name at the same time share one LanguageManager.
    /// Keys are matched case-sensitively, and a null name or key makes the Dictionary throw.
    /// </summary>
    public class LanguageManager
    {
        /// <summary>
        /// Keys are stored trimmed, but values are kept exactly as written after the first '='. For
        /// example, " Title =Hello " gives the key "Title" and the value "Hello ".
        /// </summary>
        private readonly Dictionary<string, string> m_mapTexts = new Dictionary<string, string>();

        internal LanguageManager(string strFile)
        {
            // A missing file leaves the table empty, so every lookup returns the caller's default
            // text.
            if (!File.Exists(strFile))
            {
                return;
            }
            foreach (string strLine in File.ReadAllLines(strFile, System.Text.Encoding.UTF8))
            {
                int nPos = strLine.IndexOf('=');
                // Lines with no '=' or with '=' first (an empty key) are skipped. If a key
                // repeats, the later line wins.
                if (nPos > 0)
                {
                    m_mapTexts[strLine.Substring(0, nPos).Trim()] = strLine.Substring(nPos + 1);
                }
            }
        }

        public string GetValueOrDefault(string strKey, string strDefault)
        {
            string strText;
            return m_mapTexts.TryGetValue(strKey, out strText) ? strText : strDefault;
        }
    }

    public static class MultiLanguageManager
    {
        private static readonly Dictionary<string, LanguageManager> s_mapManagers = new Dictionary<string, LanguageManager>();

        public static LanguageManager GetInstance(string strName)
        {
            lock (s_mapManagers)
            {
                LanguageManager pcManager;
                if (!s_mapManagers.TryGetValue(strName, out pcManager))
                {
                    // For the name "Vision", this gives "<StartupPath>\Language\Vision.txt".
                    string strFile = Path.Combine(Path.Combine(Application.StartupPath, "Language"), strName + ".txt");
                    pcManager = new LanguageManager(strFile);
                    s_mapManagers.Add(strName, pcManager);
                }
                return pcManager;
            }
        }
    }
}
