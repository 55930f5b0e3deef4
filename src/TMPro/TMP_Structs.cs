/*
 * Plain data structs for font weight pairs, page layout, sprite positions and parsed tag
 * attributes; only the first is marked serializable.
 */
using System;

namespace TMPro
{
	[Serializable]
	public struct TMP_FontWeights
	{
		public TMP_FontAsset regularTypeface;
		public TMP_FontAsset italicTypeface;
	}

	/// <summary>
	/// The character range and vertical metrics of one page of text.
	/// </summary>
	public struct TMP_PageInfo
	{
		public int firstCharacterIndex;
		public int lastCharacterIndex;
		public float ascender;
		public float baseLine;
		public float descender;
	}

	public struct TMP_SpriteInfo
	{
		public int spriteIndex;
		public int characterIndex;
		public int vertexIndex;
	}

	public struct TagAttribute
	{
		public int startIndex;
		public int length;
		public int hashCode;
	}

	/// <summary>
	/// A parsed tag attribute: the name hash, the value type, where the value starts and its
	/// length, and the value hash.
	/// </summary>
	public struct XML_TagAttribute
	{
		public int nameHashCode;
		public TagType valueType;
		public int valueStartIndex;
		public int valueLength;
		public int valueHashCode;
	}
}
