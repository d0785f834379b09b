/*
 * Codes describing how a tag connection ended, numbered from zero.
 */
namespace ObsaTix
{
    public enum DisconnectStatus
    {
        Ok = 0,
        ReadingError = 1,
        ReadingInterrupted = 2,
        StartLoggingInterrupted = 3
    }
}
