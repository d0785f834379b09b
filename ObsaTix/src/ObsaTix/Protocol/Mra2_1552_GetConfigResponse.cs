/*
 * Reuses the 1625 parsing with LENGTH 21, so islandTime comes from the reader clock.
 */
namespace ObsaTix.Protocol
{
	public class Mra2_1552_GetConfigResponse : Mra2_1625_GetConfigResponse
	{
		public Mra2_1552_GetConfigResponse()
		{
            LENGTH = 6 + 4 + 2 + 4 * 2 + 1;
        }
	}
}
