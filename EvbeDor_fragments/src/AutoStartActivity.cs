/*
 * Android may launch this activity for a discovered NDEF tag of either EvbeDor MIME type. Its only
 * code hands MainActivity to the base class through GetActivityType.
 */
using System;
using Android.App;
using Android.Content;
using Android.Nfc;
using ObsaTix;

namespace EvbeDor_fragments
{
    [Activity(Label = "EvbeDor")]
    [IntentFilter(new[] { NfcAdapter.ActionNdefDiscovered }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "temperature/www.evbedor.ee")]
    [IntentFilter(new[] { NfcAdapter.ActionNdefDiscovered }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "humidity/www.evbedor.ee")]
    public class AutoStartActivity : EvbeDorAutoStartActivity
    {
        public override Type GetActivityType()
        {
            return typeof(MainActivity);
        }
    }
}
