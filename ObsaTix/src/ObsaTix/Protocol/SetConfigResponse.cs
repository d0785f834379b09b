/*
 * A six-byte reply carrying only the id, the tag and the code read by GetErrorcode.
 */
namespace ObsaTix.Protocol
{
	public class SetConfigResponse : Response
	{
		public SetConfigResponse()
		{
			LENGTH = 6;
		}
	}
}
