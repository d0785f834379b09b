/*
 * Static state written by MainActivity's NFC callbacks: whether a tag is connected and the read
 * progress fraction, plus URL strings and a registration flag.
 */
namespace EvbeDor_fragments
{
    public static class Global
    {
        public static bool fragment1Created;
        public static bool tagConnected;
        public static float readProgress;
        public static string sensUrl = "";
        public static string portalUrl = "https://sensorportal.example/upload/";
        public static bool tagRegistered;
    }
}
