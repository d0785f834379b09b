/*
 * Connection states for NFC handling, from disconnected through reading to auto-start.
 */
namespace ObsaTix
{
    public enum NfcStatus
    {
        Disconnected = 0,
        Connected = 1,
        Reading = 2,
        AutoStart = 3
    }
}
