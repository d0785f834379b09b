/*
 * Callbacks for NFC tag events: an unrecognized tag, a connection with its ConnectionInfo, a
 * disconnection with a DisconnectStatus, the start and progress of reading measurements, and the
 * result of starting logging; the implementer also supplies an Android Handler.
 */
using Android.Nfc;
using Android.OS;
using ValneLor;

namespace ObsaTix
{
    public interface IEvbeDorNfc
    {
        void OnEvbeDorTagNotRecognized(Tag nfcTag);
        void OnEvbeDorTagConnected(EvbeDorTag tag, ConnectionInfo info);
        void OnEvbeDorTagDisconnected(DisconnectStatus status);
        void OnEvbeDorStartReadingMeasurements(string id, int countStored, int countTotal);
        void OnEvbeDorUpdateReadingMeasurements(string id, int countStored, int countTotal, float progress);
        void OnEvbeDorStartLoggingResult(bool success, int interval, float minimum, float maximum);
        Handler GetUiHandler();
    }
}
