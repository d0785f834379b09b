using Java.Lang;

namespace ObsaTix.Protocol
{
    public class Mra2_1625_GetConfigResponse : GetConfigResponse
    {
        public Mra2_1625_GetConfigResponse()
        {
            // 6+4+2+4*2+1+4 = 25 bytes, so islandTime comes from bytes 21..24.
            LENGTH = 6 + 4 + 2 + 4 * 2 + 1 + 4;
        }

        protected override void SetData(byte[] data)
        {
            // The base call stores Data and currentTime, then returns early for this type, so
            // every field is set here.
            base.SetData(data);
			// This is new
			var runningTime	= Util.BytesToInt(data[12], data[13]);
			var LsbFirst = data[20] != 0;
			configTime = Util.BytesToInt(data[6], data[7], data[8], data[9]);
			interval = Util.BytesToInt(data[10], data[11]);
			startDelay = 0;
			if (interval == 0) {
				this.runningTime = 0;
			} else {
				this.runningTime = runningTime / interval;
			}
			var i = Util.BytesToInt(data[14], data[15]);
			if (i >= 32768)
				i = i - 65536;
            validMinimum = i;
			i = Util.BytesToInt(data[16], data[17]);
			if (i >= 32768)
				i = i - 65536;
            validMaximum = i;
			attainedMinimum = 0;
			attainedMaximum = 0;
			count = Util.BytesToInt(data[18], data[19]);

			// start time is config time + interval if not running time is set. otherwise it's start delay + running time bits.
			// status events are generated on start time, running or count expiration time.
			startTime = configTime + interval;
			// These are new
			status |= MSG_EVENT_PRISTINE;
			if( interval>0 ) {
				status |= MSG_EVENT_CONFIGURED;
				status |= MSG_EVENT_STARTING;
				if( count>0 ) {
					status |= MSG_EVENT_LOGGING;
					if( LsbFirst == false) {
                        status |= MSG_EVENT_TEMPERATURE_TOO_HIGH;
					}
				}

				if( currentTime<configTime ) { // we also need to check time here because we are not sure that all processors are across the theoretical start event
					// just to make sure we really are starting
					status |= MSG_EVENT_LOGGING;
					// check for stopped.
					status |= MSG_EVENT_STOPPED;
					// The local runningTime is the raw value and this.runningTime is the
					// per-interval one. The two checks use different scales.
					if(runningTime == 0xffff) {
						status |= MSG_EVENT_FULL;
					} else if( this.runningTime == count) {
						status |= MSG_EVENT_EXPIRED;
					} else {
						status |= MSG_EVENT_BOD;
					}
				}
			}
			if( LENGTH<25 ) {
				islandTime = currentTime;
			} else {
				// This is new
				islandTime = Util.BytesToInt(data[21], data[22], data[23], data[24]);
			}
		}
	}
}
