/*
 * Reads the firmware and API version numbers from a 16-byte version reply, each a two-byte value
 * at offset 4, 6, 8 or 10.
 */
namespace ObsaTix.Protocol
{
	public class GetVersionResponse : Response
	{
		public GetVersionResponse()
		{
			LENGTH = 16;
		}

		/// Initialize response version 
		protected override void SetData(byte[] data)
		{
			base.SetData(data);
		}
		public int GetSwMajor()
		{
			var major = 0;
			// Each getter returns 0 when Data is null or too short to hold both bytes, so a
			// truncated reply yields 0 instead of throwing.
			if (Data != null && Data.Length > 5)
				major = Util.BytesToInt(Data[4], Data[5]);
			return major;
		}
		public int GetSwMinor()
		{
			var minor = 0;
			if (Data != null && Data.Length > 7)
				minor = Util.BytesToInt(Data[6], Data[7]);
			return minor;
		}
		public int GetApiMajor()
		{
			var minor = 0;
			if (Data != null && Data.Length > 9)
				minor = Util.BytesToInt(Data[8], Data[9]);
			return minor;
		}

		public int GetApiMinor()
		{
			var minor = 0;
			if (Data != null && Data.Length > 11)
				minor = Util.BytesToInt(Data[10], Data[11]);
			return minor;
		}
	}
}
