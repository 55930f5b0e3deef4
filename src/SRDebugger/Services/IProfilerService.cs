/*
 * Exposes the average and last frame times as floats, along with a circular buffer of profiler
 * frames.
 */
using CircularBuffer;
using SRDebugger.Services;

namespace SRDebugger.Services
{
	public interface IProfilerService
	{
		float AverageFrameTime { get; }

		CircularBuffer<ProfilerFrame> FrameBuffer { get; }

		float LastFrameTime { get; }
	}
}
