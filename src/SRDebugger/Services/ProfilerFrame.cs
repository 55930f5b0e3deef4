/*
 * Holds four double timings for one profiled frame in a value type.
 */
namespace SRDebugger.Services
{
	public struct ProfilerFrame
	{
		public double FrameTime;

		public double OtherTime;

		public double RenderTime;

		public double UpdateTime;
	}
}
