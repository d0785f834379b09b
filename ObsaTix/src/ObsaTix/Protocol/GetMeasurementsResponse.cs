using Java.Lang;
using System;

namespace ObsaTix.Protocol
{
	public class GetMeasurementsResponse : Response
	{
		public GetMeasurementsResponse()
		{
			// Stored negated; GetTemperatures reads -(LENGTH), so temperature pairs start at byte
			// 12.
			LENGTH = -(12);
		}


		/// <summary>
		/// Get measurement index of 'first' value. The other values are after that.
		/// </summary>
		/// <returns></returns>
		public int GetOffset()
		{
			// Int32.MaxValue when the offset bytes are absent.
			var offset = Int32.MaxValue;
			if (Data.Length > 7)
				offset = Util.BytesToInt(Data[6], Data[7]);
			return offset;
		}

		/// <summary>
		/// Get number of measurement data (each temperature is  a measurement).
		/// </summary>
		/// <returns></returns>
		public int GetCount()
		{
			var count = 0;
			if (Data.Length > 8)
				count = Data[8] & 0xff;
			return count;
		}

		/// Get array of measurements for list indexed by GetOffset()
		/// @return 
		public float[] GetTemperatures()
		{
			var data = new float[GetCount()];
			for (var i = 0; i < GetCount(); i++)
			{
				var t = Util.BytesToInt(Data[-(LENGTH) + 2 * i + 0], Data[-(LENGTH) + 2 * i + 1]);
				// Signed 16-bit tenths of a degree: 65526 becomes -10, giving -1.0.
				if (t >= 32768)
					t = t - 65536;
				data[i] = ((float)t) / 10;
			}

			return data;
		}
	}
}
