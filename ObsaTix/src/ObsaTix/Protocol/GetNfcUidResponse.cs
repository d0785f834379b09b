/*
 * Declares a 10-byte reply whose GetUid returns all of Data, header included.
 */
namespace ObsaTix.Protocol
{
	public class GetNfcUidResponse : Response
	{
		public GetNfcUidResponse()
		{
			LENGTH = 10;
		}
		public byte[] GetUid() { return Data; }
	}
}
