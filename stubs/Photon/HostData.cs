// Stand-in for UnityEngine.HostData, legacy networking's record of a listed game server, which the Photon quick-match code still names.
namespace UnityEngine
{
	public sealed class HostData
	{
		public string[] ip;
		public string comment;
	}
}
