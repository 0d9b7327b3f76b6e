namespace ixtadex
{
    /// <summary>
    /// The exit codes of ixtadex. OkDebug is the base of the debug flags that -dbgget returns
    /// (OkDebug + flags, the flags below 0x10).
    /// </summary>
    public enum ExitCode
    {
        Success = 0,
        SUCCESS = Success,
        Exception = 1,
        ErrorCfgMgr = 2,
        BadParameters = 3,
        ErrorUnexpected = 4,
        NotExist = 5,
        ErrorCore = 6,
        ErrorImportNotExist = 7,
        RetryOperation = 8,
        ERROR_LIBXML2_READER_INVALID_VERSION = 9,
        OkDebug = 0x40
    }

    /// <summary>
    /// Button numbers: BTN_FIRST means no button.
    /// </summary>
    public static class eBTN
    {
        public const int BTN_FIRST = drvletcore.CfgmgrDataConfig.NonButtonNumber;
    }

    /// <summary>
    /// The log of ixtadex: Oslib's.
    /// </summary>
    public static class Log
    {
        public static void Debug(string a_szMessage)
        {
            drvletcore.Oslib.LogDebug(a_szMessage);
        }

        public static void Info(string a_szMessage)
        {
            drvletcore.Oslib.LogInfo(a_szMessage);
        }

        public static void Error(string a_szMessage)
        {
            drvletcore.Oslib.LogError(a_szMessage);
        }
    }
}
