/*
 * Declares an 18-byte reply whose GetUid returns all of Data, header included.
 */
namespace ObsaTix.Protocol
{
	public class GetUidResponse : Response
	{
		public GetUidResponse()
		{
            LENGTH = 18;
		}

		public byte[] GetUid() { return Data;  }
	}
}
