using Java.Lang;

namespace ObsaTix.Protocol
{
	public class MeasureTemperatureResponse : Response
	{
		public MeasureTemperatureResponse()
		{
			// A negative LENGTH gives the header size, here 6, and the temperature follows it.
			LENGTH = -(6);
		}

		/// Get temperature
		/// @return Temperature value
		public float GetTemperature()
		{
			var t = -40.0f; // error value;
			// Only an 8-byte reply is decoded; any other length returns the -40.0 error value.
			// Example: raw 0xFF38 (65336) becomes -200, which gives -20.0.
			if (Data.Length == -(LENGTH) + 2)
			{
				var a = Util.BytesToInt(Data[-(LENGTH) + 0], Data[-(LENGTH) + 1]);
				if (a >= 32768)
					a = a - 65536;
				t = ((float)a) / 10;
			}
			return t;
		}

		/// Is temperature value valid (and not an error)?
		/// @return 'true if valid', otherwise false
		public bool IsValid()
		{
			var t = GetTemperature();
			return t > Util.MINIMUM_VALID_TEMPERATURE_VALUE && t < Util.MAXIMUM_VALID_TEMPERATURE_VALUE;
		}
	}
}
