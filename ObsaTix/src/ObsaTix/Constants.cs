/*
 * String constants naming one Android shared-preferences file and the keys that store a name, a
 * birthday, an image URI with its scale and X/Y translation, an alarm temperature and a
 * temperature adjustment.
 */
namespace ObsaTix
{
    public static class Constants
    {
        public const string SharedPreferencesName = "prefs";
        public const string PrefsNameKey = "name";
        public const string PrefsBirthdayKey = "birthday";
        public const string PrefsImageUriKey = "uri";
        public const string PrefsImageScaleKey = "scale";
        public const string PrefsImageTransXKey = "transx";
        public const string PrefsImageTransYKey = "transy";
        public const string PrefsAlarmTempKey = "alarmtemp";
        public const string PrefsTempAdjustKey = "tempadjust";
    }
}
