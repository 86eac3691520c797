// Stands in for the namespace of Unity's social platform API, which the game imports but does not use.
namespace UnityEngine.SocialPlatforms
{
}
