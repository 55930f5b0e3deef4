/*
 * Eleven emote faces, numbered 0 to 10 in declaration order.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum EmoteEmotion
	{
		Grin,
		Laugh,
		Tongue,
		ThumbsUp,
		Wink,
		Cool,
		Sleeping,
		Meh,
		Shocked,
		Cry,
		Angry,
	}
}
