/*
 * Maps the status in an XML reply to an ExitCode: success, busy and nomemory each get their own
 * code, and any other status yields Unexpected.
 */
namespace drvletcore {
    public static class ExitCodeConvert {
        public static ExitCode FromXmlStatus(in string a_szReply) {
            switch (Oslib.XmlGetStatus(in a_szReply)) {
            default:
                return ExitCode.Unexpected;
            case "success":
                return ExitCode.NoError;
            case "busy":
                return ExitCode.Busy;
            case "nomemory":
                return ExitCode.LowMemory;
            }
        }
    }
} // drvletcore
