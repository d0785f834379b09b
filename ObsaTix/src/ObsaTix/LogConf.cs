/*
 * Static loggers for each area of the library, each created with its own name and a level. Raw NFC
 * traffic and storage get verbose, and the rest get debug. Callers log through the fields, as
 * CommunicationTask does with LogNfc and LogNfcRaw.
 */
using AndroidLogger;

namespace ObsaTix
{
    public static class LogConf
    {
        public static readonly Logger LogApp = new Logger("ObsaTixApp", Levels.LEVEL_DEBUG);
        public static readonly Logger LogJson = new Logger("ObsaTixJson", Levels.LEVEL_DEBUG);
        public static readonly Logger LogLifeCycles = new Logger("ObsaTixLifeCycles", Levels.LEVEL_DEBUG);
        public static readonly Logger LogMetadata = new Logger("ObsaTixMetadata", Levels.LEVEL_DEBUG);
        public static readonly Logger LogNfc = new Logger("ObsaTixNfc", Levels.LEVEL_DEBUG);
        /// <summary>
        /// Exchange writes every encoded command here before sending it.
        /// </summary>
        public static readonly Logger LogNfcRaw = new Logger("ObsaTixNfcRaw", Levels.LEVEL_VERBOSE);
        public static readonly Logger LogShare = new Logger("ObsaTixShare", Levels.LEVEL_DEBUG);
        public static readonly Logger LogSql = new Logger("ObsaTixSql", Levels.LEVEL_DEBUG);
        public static readonly Logger LogStorage = new Logger("ObsaTixStorage", Levels.LEVEL_VERBOSE);
        public static readonly Logger LogTagListener = new Logger("ObsaTixTagListener", Levels.LEVEL_DEBUG);
        public static readonly Logger LogTimestampCalc = new Logger("ObsaTixTimestampCalc", Levels.LEVEL_DEBUG);
    }
}
