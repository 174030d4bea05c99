/*
 * Builds paths to the application's files by concatenating the current AppDomain's base directory
 * with fixed names. No separator is inserted, so the names resolve inside that directory only
 * while BaseDirectory ends with one. The history extension is exposed alone, with no directory
 * attached.
 */
using System;
using System.Diagnostics;

namespace GardaDex.CoreProcessor.CommonProgram
{
    public static class PathValues
    {
        private const string MAILFORMLINK_RELATIVEPATH = "mailform.url";
        private const string SETTINGS_FILES_NAME = "settings";
        private const string RECENTSTATES_FILES_NAME = "states";
        private const string SUGGESTS_FILES_NAME = "suggests";
        private const string HISTORYFILES_EXTENSION = ".his";

        public static string ApplicationDirectory
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }
        public static string Settings_FilesPath
        {
            get
            {
                return ApplicationDirectory + SETTINGS_FILES_NAME;
            }
        }
        public static string RecentStates_FilesPath
        {
            get
            {
                return ApplicationDirectory + RECENTSTATES_FILES_NAME;
            }
        }
        public static string Suggests_FilesPath
        {
            get
            {
                return ApplicationDirectory + SUGGESTS_FILES_NAME;
            }
        }
        public static string HistoryFiles_Extension
        {
            get
            {
                return HISTORYFILES_EXTENSION;
            }
        }

        /// <summary>
        /// Hands the shortcut file to Process.Start; any exception, including one for a missing
        /// file, is swallowed, so callers get no signal of failure.
        /// </summary>
        public static void OpenMailFormLink()
        {
            try
            {
                Process.Start(ApplicationDirectory + MAILFORMLINK_RELATIVEPATH);
            }
            catch { }
        }
    }
}
