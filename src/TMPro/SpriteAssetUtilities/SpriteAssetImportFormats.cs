/*
 * Sprite asset import formats, with None at 0 and one named format at 1.
 */
namespace TMPro.SpriteAssetUtilities
{
	public enum SpriteAssetImportFormats
	{
		None,
		TexturePacker
	}
}
