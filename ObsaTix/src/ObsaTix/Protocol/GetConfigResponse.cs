using Android.OS;
using System;
using ValneLor;

namespace ObsaTix.Protocol
{
	/// <summary>
	/// Parses the GETCONFIG reply. The fields start at byte 6, after the id, tag and four status
	/// bytes that Response.GetErrorcode reads, and follow the "general case" layout above.
	/// </summary>
	public class GetConfigResponse : Response
	{//
        // general case
        // 
        // id 1
        // tag 1
        // addr 2
        // magic 2
        // config time 4
        // interval 2
        // start delay 4
        // running time 4
        // valid min 2
        // valid max 2
        // attained min 2
        // attained max 2
        // count 2

        // p3, added
        // status 4
        // start time 4
        // island time 4
        // uid array 8

        // for mra2
        // id 1
        // tag 1
        // addr 2
        // magic 2
        // config time 4
        // interval 2
        // controls bitfield a 2
        // error codes bitfield b 2

        protected const int MSG_EVENT_PRISTINE = 0x00000001;
		protected const int MSG_EVENT_CONFIGURED = 0x00000002;
		protected const int MSG_EVENT_STARTING = 0x00000004;
		protected const int MSG_EVENT_LOGGING = 0x00000008;
		protected const int MSG_EVENT_STOPPED = 0x00000010;

		// bit-wise or of TEMPERATURE_TOO_HIGH, TOO_LOW, or BOD
		protected const int MSG_EVENT_TEMPERATURE_TOO_HIGH = 0x00000020;
		protected const int MSG_EVENT_TEMPERATURE_TOO_LOW = 0x00000040;
		protected const int MSG_EVENT_BOD = 0x00000080;

		protected const int MSG_EVENT_FULL =     0x00000100;
		protected const int MSG_EVENT_EXPIRED =  0x00000200;
		protected int currentTime;
		protected int configTime;
		protected int interval;
		protected int startDelay;
		protected int runningTime;
		protected int validMinimum;
		protected int validMaximum;
		protected int attainedMinimum;
		protected int attainedMaximum;
		protected int count;
		protected int status;
		protected int startTime;
		protected int islandTime;


        public GetConfigResponse()
        {
            // 6+4+2+4+4+2+2+2+2+2+4+4+4 = 42 bytes, so the last byte read below is data[41].
            LENGTH = 6 + 4 + 2 + 4 + 4 + 2 + 2 + 2 + 2 + 2 + 4 + 4 + 4;
        }

        protected override void SetData(byte[] data)
        {
            base.SetData(data);
            // This is the reader clock in seconds at parse time. GetCorrectionFactor compares it
            // against the device's configTime and islandTime.
            currentTime = (Int32)(Java.Lang.JavaSystem.CurrentTimeMillis() / 1000);
			// That subclass parses its own layout and only needs Data and currentTime from here.
			if (this is Mra2_1625_GetConfigResponse)
				 return;
             
			configTime = Util.BytesToInt(data[6], data[7], data[8], data[9]);
			interval = Util.BytesToInt(data[10], data[11]);
			startDelay = Util.BytesToInt(data[12], data[13], data[14], data[15]);
			runningTime = Util.BytesToInt(data[16], data[17], data[18], data[19]);
			// Sign-extends a 16-bit two's complement value: 0xFFF6 (65526) becomes -10.
			var i = Util.BytesToInt(data[20], data[21]);
			if (i >= 32768)
				i = i - 65536;
            validMinimum = i;
			i = Util.BytesToInt(data[22], data[23]);
			if (i >= 32768)
				i = i - 65536;
            validMaximum = i;
			i = Util.BytesToInt(data[24], data[25]);
			if (i >= 32768)
				i = i - 65536;
            attainedMinimum = i;
			i = Util.BytesToInt(data[26], data[27]);
			if (i >= 32768)
                i = i - 65536;
            attainedMaximum = i;
			count = Util.BytesToInt(data[28], data[29]);
			status = Util.BytesToInt(data[30], data[31], data[32], data[33]);
			startTime = Util.BytesToInt(data[34], data[35], data[36], data[37]);
			islandTime = Util.BytesToInt(data[38], data[39], data[40], data[41]);
			LogConf.LogNfc.D(string.Format("GetConfigResponse: startTime = {0} currentTime = {1} validMinimum = {2} validMaximum = {3} count = {4} attainedMinimum = {5} attainedMaximum = {6} interval = {7} runningTime = {8}", startTime, currentTime, validMinimum, validMaximum, count, attainedMinimum, attainedMaximum, interval, runningTime));
		}

		public int GetConfigTime() { return configTime; }
		public int GetInterval() { return interval; }
		public int GetStartDelay() { return startDelay; }
		public int GetRunningTime() { return runningTime; }
		public int GetValidMinimum() { return validMinimum; }
		public int GetValidMaximum() { return validMaximum; }
		public int GetAttainedMinimum() { return attainedMinimum; }
		public int GetAttainedMaximum() { return attainedMaximum; }
		public int GetCount() { return count; }
		public int GetStartTime() { return startTime; }

		/// Memory is full bit is set
		public bool MemoryIsFull() {
			return (status & MSG_EVENT_FULL) != 0;
		}

		/// Count bit is non-zero
		public bool CountIsLimited() {
			// A running time above zero means a limit is set.
			return runningTime > 0;
		}

		/// Count limit reached
		public bool CountLimitIsReached() {
			return (status & MSG_EVENT_EXPIRED) != 0;
		}

		/// Logger is pristine when no config has ever been sent to it.
		public bool IsPristine() {
			// Each Is* state test requires its own bit and all later state bits clear, so at most
			// one of IsPristine, IsConfigured, IsStarting, IsLogging and IsStopped is true.
			return ((status & MSG_EVENT_PRISTINE) != 0) && ((status & (MSG_EVENT_CONFIGURED|MSG_EVENT_STARTING|MSG_EVENT_LOGGING|MSG_EVENT_STOPPED)) == 0);
		}

		/// Logger is configured when it has been configured but currently neither starting logging, nor logging nor stopped 
		public bool IsConfigured() {
			return ((status & MSG_EVENT_CONFIGURED) != 0) && ((status & (MSG_EVENT_STARTING|MSG_EVENT_LOGGING|MSG_EVENT_STOPPED)) == 0);
		}

		/// Logger is starting when it will start logging but currently neither logging nor stopped 
		public bool IsStarting() {
			return ((status & MSG_EVENT_STARTING) != 0) && ((status & (MSG_EVENT_LOGGING|MSG_EVENT_STOPPED)) == 0);
		}

		/// Logger is logging when logging is active 
		public bool IsLogging() {
			return ((status & MSG_EVENT_LOGGING) != 0) && ((status & (MSG_EVENT_STOPPED)) == 0);
		}

		// Logger is stopped when it has automatically (via count limit reached) of manually (via stopping command) between at least one start and no clearing
		public bool IsStopped() {
			return ((status & MSG_EVENT_STOPPED) != 0);
		}

		/// Logger is valid if it has no too-low, too-high, or battery-out-of-damped bit set
		public bool IsValid() {
			// Mask 0x3f0 covers every bit from STOPPED (0x010) through EXPIRED (0x200), so any one
			// of them makes this false.
			return ((status & 0x3f0) == 0);
		}

        /// <summary>
        /// This is the ratio of reader-elapsed to device-elapsed seconds since config. Example:
        /// config 1000, island 1100, current 1105 gives 105/100 = 1.05. A ratio off by more than
        /// 10% returns 1.
        /// </summary>
        public Double GetCorrectionFactor()
        {
            Double ScalingFactor;

            if (CommunicationTask.LastMimeType?.Equals("humidity/www.evbedor.ee") == true)
            {
                // In autologging mode configTime & island time are based on device clock, and current time on the reader.
                // After all, time scaling can be computed, but that will fail in many cases. 
                ScalingFactor = (currentTime - configTime) / (Double)(islandTime - configTime);
                var logTime = islandTime - configTime;
                LogConf.LogTimestampCalc.V($"Current={currentTime.UtcToLocalDateString()} Conf={configTime.UtcToLocalDateString()} island={islandTime.UtcToLocalDateString()} deviation={currentTime - islandTime} count={GetCount()} activeTime={logTime} CF={ScalingFactor:0.000}");

                // Returns before the deviation check, so with no samples the factor is always 1.
                if (GetCount() == 0)   // Skip computing last time if no measurements are captured
                    return 1;

                // latestTime is only logged. It never changes the returned factor.
                var latestTime = 0L;
                {   // test scaling with last measurement value
                    var testScale = ScalingFactor * GetInterval();

                    var lastSample = GetCount() / 2;
                    latestTime = (long)(testScale * (lastSample - 1) + configTime + startDelay);
                    LogConf.LogTimestampCalc.V("Last=" + latestTime.UtcToLocalDateString());
                }


                // Written as !(x <= 0.10) so that NaN (island equal to config, 0/0) and Infinity
                // also fall back to 1.
                if (!(System.Math.Abs(1.0 - ScalingFactor) <= 0.10)) // 10% deviation, or no time passed since config (NaN)
                {
                    LogConf.LogTimestampCalc.E("Something went wrong. This deviation is simply not possible. Likely a reset occurred, or memory got full and measurements stopped. Set correction factor to 1");
                    return 1;  // Assume no deviation, we're using device clock anyway. 
                }
                return ScalingFactor;
            }
            else
            {
                ScalingFactor = (currentTime - configTime) / (Double)(islandTime - configTime);
                if (!(System.Math.Abs(1.0 - ScalingFactor) <= 0.10)) // 10% deviation, or no time passed since config (NaN)
                {
                    LogConf.LogTimestampCalc.E("Something went wrong. This deviation is simply not possible. Likely a reset occurred, or memory got full and measurements stopped. Set correction factor to 1");
                    return 1;  // Assume no deviation, we're using device clock anyway. 
                }
            }
			return ScalingFactor;
        }
	}
}
