using System;
using System.Linq;
using System.Reflection;
using Evritra.VantageService.ContractHandler.DeviceInfo;
using Xunit;

namespace Security.Tests.DeviceService
{
	/// <summary>
	/// CPU frequency sampling; the counters come from ntdll, the arithmetic is the monitor's.
	/// </summary>
	[Collection("DeviceService")]
	public class ProcessorFrequencyTests
	{
		[Fact]
		public void MonitorNeedsTheWindowsCounters()
		{
			Assert.Throws<DllNotFoundException>(() => ProcessorFrequencyMonitor.Monitor(ghz => false));
		}

		/// <summary>
		/// One processor block: number, state count 2, then two hit counts with their percent.
		/// </summary>
		private static byte[] Distribution(ulong hits0, byte percent0, ulong hits1, byte percent1)
		{
			var count = Environment.ProcessorCount;
			var header = 4 + 4 * count;
			var buffer = new byte[header + 40 * count];
			BitConverter.GetBytes(count).CopyTo(buffer, 0);
			for (var i = 0; i < count; i++)
			{
				var offset = header + 40 * i;
				BitConverter.GetBytes(offset).CopyTo(buffer, 4 + 4 * i);
				BitConverter.GetBytes(i).CopyTo(buffer, offset);
				BitConverter.GetBytes(2).CopyTo(buffer, offset + 4);
				BitConverter.GetBytes(hits0).CopyTo(buffer, offset + 8);
				buffer[offset + 16] = percent0;
				BitConverter.GetBytes(hits1).CopyTo(buffer, offset + 24);
				buffer[offset + 32] = percent1;
			}
			return buffer;
		}

		[Fact]
		public void FractionWeighsEachStateByItsNewHits()
		{
			var type = typeof(ProcessorFrequencyMonitor);
			var states = type.GetMethod("GetStateDistributions", BindingFlags.NonPublic | BindingFlags.Static);
			var fraction = type.GetMethod("CalculateFraction", BindingFlags.NonPublic | BindingFlags.Static);
			Func<byte[], Array> parse = b =>
			{
				var list = ((System.Collections.IEnumerable)states.Invoke(null, new object[] { b })).Cast<object>().ToArray();
				var array = Array.CreateInstance(states.ReturnType.GetGenericArguments()[0], list.Length);
				Array.Copy(list, array, list.Length);
				return array;
			};

			var prev = parse(Distribution(100, 100, 50, 50));
			var cur = parse(Distribution(130, 100, 60, 50));
			// 30 hits at 100 % and 10 at 50 %: 3500 / (100 * 40).
			Assert.Equal(0.875, (double)fraction.Invoke(null, new object[] { cur, prev }), 6);
			Assert.Equal(0.0, (double)fraction.Invoke(null, new object[] { prev, prev }));
			// A counter passing 32 bits between two samples: 32 new hits, all at 100 %.
			Assert.Equal(1.0, (double)fraction.Invoke(null, new object[] { parse(Distribution(0x100000010, 100, 50, 50)), parse(Distribution(0xFFFFFFF0, 100, 50, 50)) }), 6);
		}
	}
}
