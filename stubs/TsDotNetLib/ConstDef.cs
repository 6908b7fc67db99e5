// Stand-in for the maker's TsDotNetLib, which no registry serves: only the constants that the
// installer uses.
namespace TsDotNetLib
{
    public static class ConstDef
    {
        public static class EventName
        {
            // Set by the installer when its main window closes.
            public const string IPCEVENT_EVLANO_TERMINATE = "IPCEVENT_EVLANO_TERMINATE";
        }

        /// <summary>
        /// Exit codes of Updater.exe. The installer also reads 3 and 5 as network errors.
        /// </summary>
        public enum UpdaterExitCode
        {
            EXITCODE_OK = 0
        }

        /// <summary>
        /// The pages that MainWindow.ChangePage navigates to.
        /// </summary>
        public enum PageIndex
        {
            PREPARE_PAGE,
            SELECT_INSTALL_PATH_PAGE,
            ERROR_PAGE,
            PROGRESSING_PAGE,
            CHECK_SERVICE_URL_PAGE,
            FINSHED_PAGE
        }
    }
}
