/*
 * Option enums for text layout, masking, tags and rendering; most use implicit values starting at
 * 0.
 */
namespace TMPro
{
	public enum CaretPosition
	{
		None,
		Left,
		Right
	}

	public enum Compute_DistanceTransform_EventTypes
	{
		Processing,
		Completed
	}

	public enum MaskingOffsetMode
	{
		Percentage,
		Pixel
	}

	public enum MaskingTypes
	{
		MaskOff,
		MaskHard,
		MaskSoft
	}

	public enum TMP_TextElementType
	{
		Character,
		Sprite
	}

	/// <summary>
	/// Values are powers of two, so they can be combined bitwise; 0 means no type.
	/// </summary>
	public enum TagType
	{
		None = 0,
		NumericalValue = 1,
		StringValue = 2,
		ColorValue = 4
	}

	public enum TagUnits
	{
		Pixels,
		FontUnits,
		Percentage
	}

	public enum TextRenderFlags
	{
		DontRender = 0,
		Render = 255
	}

	public enum TextureMappingOptions
	{
		Character,
		Line,
		Paragraph,
		MatchAspect
	}

	public enum VertexSortingOrder
	{
		Normal,
		Reverse
	}

	/// <summary>
	/// Horizontal values use bits 1 to 32 and vertical values use bits 256 to 8192, so one of each
	/// can be combined by OR without overlap, for example Center plus Middle gives 514.
	/// </summary>
	public enum _HorizontalAlignmentOptions
	{
		Left = 1,
		Center = 2,
		Right = 4,
		Justified = 8,
		Flush = 16,
		Geometry = 32
	}

	public enum _VerticalAlignmentOptions
	{
		Top = 256,
		Middle = 512,
		Bottom = 1024,
		Baseline = 2048,
		Geometry = 4096,
		Capline = 8192
	}
}
