using System;
using Android.OS;
using Android.Runtime;
using Java.Util;
using ValneLor;

namespace ObsaTix.Protocol
{
	/// <summary>
	/// Only Data goes into a Parcel; LENGTH and parsed fields are not written.
	/// </summary>
	public class Response : Java.Lang.Object, IParcelable
	{
		protected int LENGTH;
		protected byte[] Data;
		public Response() {}
		public Response(byte[] data) : this() 
		{
			SetData(data);
		}

		/// <summary>
		/// A positive LENGTH is a fixed length and a negative one is a header size. Data keeps the
		/// caller's array, not a copy.
		/// </summary>
		protected virtual void SetData(byte[] data)
		{
			var l = 0;
			if( LENGTH>0 ) {
				l = LENGTH;
			} else {
				l = data.Length;
				l -= -(LENGTH);
			}
			this.Data = data;
		}

		/// <summary>
		/// This also changes Message.hwVersion globally for later calls.
		/// </summary>
		internal static Response Decode(byte[] payload)
		{
			// To decode mra1 or mra2 packets swVersion and hwVersion parameter need to be known. So override hwVersion
			Message.hwVersion = Message.HwVersion.MRA2;
			return Decode(payload, Message.swVersion, Message.hwVersion);
		}
		internal static Response Decode(byte[] payload, Message.SwVersion swVersion, Message.HwVersion hwVersion)
		{
			// Mra1 response:  00 02 02 00 3A 00  -->  0x02 = GETVERSION, Response: <status code> <8-byte response>
			// Mra2 response:  00 02 00 05 15 51  -->  0x00 = Directionality, 0x02 = GETVERSION, Response: <status code> <directionality(only 1.625)> <8-byte response>
			// Where <status code> = 0x00 == success, anything else is a failure. <8-byte response> = Depends on each command --> GETVERSION = f/w version: eg. 3A 00 00 00  (0x3A == v5.850)
			// <directionality> = 0 --> LSB, 
			LogConf.LogNfcRaw.VArr("Decode response", payload);
			Response decoded = null;
			Type responseType = null;
			if (payload == null) { LogConf.LogNfcRaw.D("No data payload == null"); }
			else if (payload.Length < 2) { LogConf.LogNfcRaw.D("Not enough data " + Arrays.ToString(payload)); }
			else
			{
				bool directionality_ok;
				// For 1625 and 1734, byte 1 must equal 1 or nothing is decoded. An unlisted
				// version is rejected.
				if (swVersion == Message.SwVersion.UNKNOWN || swVersion == Message.SwVersion._1514_ || swVersion == Message.SwVersion._1552_)
					directionality_ok = true; // no directionality bit set in 1514 but at least in 1552   9a---104c0033
				else if (swVersion == Message.SwVersion._1625_ || swVersion == Message.SwVersion._1734_)
				{
					// directionality bit is set in 1625 and at least 1734
					directionality_ok = (payload[1] == 1);
					LogConf.LogNfcRaw.D("Directionality byte == "+payload[1].ToString());
				} else {
					directionality_ok = false;
					LogConf.LogNfcRaw.WArr("Code error: swVersion = "+swVersion.Version, payload);
				}

				// find response by tag. Payload[0] stores responseID, payload[1] tag value. 
				if (directionality_ok)
				{
					LogConf.LogNfcRaw.D($"hwVersion={hwVersion.Nr} swVersion={swVersion.Version}");
					// The hw/sw pair must be a key in Message.Response. These lookups are outside
					// the try, so a missing key or MRA1's null table throws to the caller.
					var responseClasses = Message.Response[hwVersion][swVersion];
					if (responseClasses != null)
						responseClasses.TryGetValue(Message.Id.GetEnum(payload[0]), out responseType);
					if (responseType != null)
					{
						try
						{
							// The type needs a public parameterless constructor. Failures while
							// creating or parsing are caught and logged.
							decoded = Activator.CreateInstance(responseType) as Response;
							if (responseType.Equals(typeof(GetConfigResponse)))  // test of config old to new
								LogConf.LogNfc.V($"ResponseType={responseType}");
							decoded?.SetData(payload);
						}
						catch (System.Exception e)
						{	
							LogConf.LogNfcRaw.WArr("Couldn't create response " + e, payload);
						}
					} else
						LogConf.LogNfcRaw.WArr("Unknown message", payload);
				}
			}

			// This is null for a null or short payload, a failed directionality check, or an id
			// missing from the table.
			return decoded;
		}

		public override string ToString()
		{
			if (Data == null)
				return "R." + GetId().ToString() + "." + GetTag().ToString();
            else
                return "R." + GetId().ToString() + "." + GetTag().ToString() + " - " + Arrays.ToString(Data);
        }

		public Message.Id GetId()
		{
			var id = Message.Id.NONE;
			// Gives NONE when there is no data.
			if (Data != null && Data.Length > 0)
				id = Message.Id.GetEnum(Data[0]);
			return id;
		}

		public int GetTag()
		{
			var tag = 0;
			if (Data != null && Data.Length > 1)
				tag = Data[1] & 0xff;
			return tag;
		}

		// MARK: - IParcelable

		public int DescribeContents()
		{
			return 0;
		}

		public void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
		{
			dest.WriteByteArray(Data);
		}

		private void ReadFromParcel(Parcel src)
		{
			Data = src.CreateByteArray();
		}

		/// <summary>
		/// Get error code. The function is not general purpose and can't used for addition char's (e.g byte[1].)
		/// Checking the byte value is not the right way because this disturbs USB and BT connection communication. 
		/// The communication part expects always 16 byte. if this will change some changes need to done in the communication part
		/// </summary>
		/// <returns></returns>
		public int GetErrorcode()
		{
			// Needs at least 6 bytes in Data. Bytes 2..5 hold the status code, where 0 means
			// success.
			return Util.BytesToInt(Data[2], Data[3], Data[4],Data[5]);
		}
	}
}
