/*
 * Estimates the current processor frequency in GHz by sampling the kernel's per-processor
 * performance state counters at a fixed interval. The maximum MHz is read once. Each sample parses
 * the raw distribution buffer into per-processor state records and compares their hit counts with
 * the previous sample. A hit-weighted average of the percent frequencies then scales the maximum,
 * and the result is passed to a callback that decides whether sampling continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;


namespace Evritra.VantageService.ContractHandler.DeviceInfo
{
    public static class ProcessorFrequencyMonitor
    {
        /// <summary>
        /// Blocks the calling thread. It stops only when the callback returns false or is null;
        /// with a null callback it stops after the first sample.
        /// </summary>
        public static void Monitor(ReportFrequency frequencyCallback, int sampleFrequencyMs = 1000)
        {
            var maxFrequency = GetMaxFrequency(Environment.ProcessorCount);

            var prev = GetStateDistributions(GetPerformanceDistribution()).ToArray();

            while (true)
            {
                var cur = GetStateDistributions(GetPerformanceDistribution()).ToArray();
                var fraction = CalculateFraction(cur, prev);
                // MHz times fraction, divided by 1000, gives GHz. Example: 3000 MHz × 0.75 / 1000
                // = 2.25.
                var freqInG = maxFrequency * fraction / 1000d;

                if (frequencyCallback?.Invoke(freqInG) != true)
                {
                    break;
                }

                Thread.Sleep(sampleFrequencyMs);

                // prev advances only after the sleep, so each fraction covers exactly one interval
                // of hits.
                prev = cur;
            }
        }

        /// <summary>
        /// Weights each state's percent frequency by the hits gained since the previous sample.
        /// Example: 100 hits at 100 and 100 hits at 50 give 15000 / (100 × 200) = 0.75. No new hits
        /// at all returns 0.
        /// </summary>
        private static double CalculateFraction(StateDistribution[] curDistribution, StateDistribution[] prevDistributions)
        {
            ulong hits = 0;
            
            double result = 0;

            for (var i = 0; i < Environment.ProcessorCount; i++)
            {
                // Only the two states that StateDistribution parses are read.
                foreach (var index in new[] {0, 1})
                {
                    var h = curDistribution[i].States[index].Hits - prevDistributions[i].States[index].Hits;
                    var p = curDistribution[i].States[index].PercentFrequency;
                    hits += h;
                    result += h * p;
                }
            }
            
            if (hits == 0)
            {
                return 0;
            }
            
            return result / (100 * hits);
        }

        private static byte[] GetPerformanceDistribution()
        {
            var result = IntPtr.Zero;

            var bufferSize = 0;
            // The first call passes a zero-length buffer only to learn the required size in
            // bufferSize.
            var status =
                NativeMethods.NtQuerySystemInformation(NativeMethods.SystemProcessorPerformanceDistribution, result, 0, out bufferSize);

            // Unmanaged memory is allocated for the second call, copied into a managed array, and
            // then freed.
            result = Marshal.AllocHGlobal(bufferSize);

            status = NativeMethods.NtQuerySystemInformation(NativeMethods.SystemProcessorPerformanceDistribution,
                result,
                bufferSize, out bufferSize);

            var b = new byte[bufferSize];

            Marshal.Copy(result, b, 0, bufferSize);

            Marshal.FreeHGlobal(result);

            return b;
        }

        /// <summary>
        /// All processors are queried in one buffer, but only the first entry's MaxMhz is used.
        /// </summary>
        private static uint GetMaxFrequency(int procCount)
        {
            var structSize = Marshal.SizeOf(typeof(NativeMethods.ProcessorPowerInformation));

            var buffer = new NativeMethods.ProcessorPowerInformation[procCount];

            NativeMethods.NtPowerInformation(NativeMethods.ProcessorInformation, IntPtr.Zero, 0, buffer,
                buffer.Length * structSize);

            return buffer[0].MaxMhz;
        }

        private static IEnumerable<StateDistribution> GetStateDistributions(byte[] array)
        {
            var dis = new PerformanceDistribution(array);

            for (var i = 0; i < Environment.ProcessorCount; i++)
            {
                // Each record is cut out of the full buffer at the offset listed for that
                // processor, with a fixed length of 40 bytes.
                var s = new StateDistribution(array.Skip(dis.OffSets[i]).Take(StateDistribution.Size).ToArray());

                yield return s;
            }
        }

        internal static class NativeMethods
        {
            private const string NtDll = "ntdll.dll";
            internal static readonly int ProcessorInformation = 11;
            internal static readonly int SystemProcessorPerformanceDistribution = 100;

            [DllImport(NtDll)]
            internal static extern uint
                NtPowerInformation(int level, IntPtr lpInputBuffer, int nInputBufferSize,
                    [Out] ProcessorPowerInformation[] lpOutputBuffer, int nOutputBufferSize);

            [DllImport(NtDll)]
            internal static extern uint
                NtQuerySystemInformation(int systemInformationClass, IntPtr systemInformation,
                    int systemInformationLength, out int returnLength);

            internal struct ProcessorPowerInformation
            {
                public uint Number;
                public uint MaxMhz;
                public uint CurrentMhz;
                public uint MhzLimit;
                public uint MaxIdleState;
                public uint CurrentIdleState;
            }
        }

        /// <summary>
        /// Reads the buffer header: the first 32-bit value is the processor count, followed by that
        /// many byte offsets.
        /// </summary>
        internal class PerformanceDistribution
        {
            public PerformanceDistribution(byte[] array)
            {
                // The whole byte buffer is reinterpreted as 32-bit integers.
                var numArray = new int[array.Length / 4];

                Buffer.BlockCopy(array, 0, numArray, 0, array.Length);

                ProcessorCount = numArray[0];

                OffSets = numArray.Skip(1).Take(ProcessorCount).ToArray();
            }

            public int ProcessorCount { get; }

            public int[] OffSets { get; }
        }

        internal class StateDistribution
        {
            /// <summary>
            /// An 8-byte header holding the processor number and state count, then two 16-byte
            /// HitCount entries: 8 + 2 × 16 = 40.
            /// </summary>
            public const int Size = 40;

            public StateDistribution(byte[] array)
            {
                var numArray = new int[2];

                Buffer.BlockCopy(array, 0, numArray, 0, 8);

                ProcessorNumber = numArray[0];
                StateCount = numArray[1];

                // States is filled only when exactly two states are reported; otherwise it stays
                // null.
                if (StateCount == 2)
                {
                    States = new[]
                    {
                        new HitCount(array.Skip(8).Take(HitCount.Size).ToArray()),
                        new HitCount(array.Skip(24).Take(HitCount.Size).ToArray())
                    };
                }
            }

            public int ProcessorNumber { get; }
            public int StateCount { get; }
            public HitCount[] States { get; }
        }

        internal class HitCount
        {
            public const int Size = 16;

            /// <summary>
            /// All 8 bytes of the hit counter are copied; the percent frequency is the
            /// byte at offset 8.
            /// </summary>
            public HitCount(byte[] array)
            {
                var numArray = new ulong[1];
                
                Buffer.BlockCopy(array, 0, numArray, 0, 8);

                Hits = numArray[0];

                PercentFrequency = array[8];
            }

            public ulong Hits { get; }

            public byte PercentFrequency { get; }
        }

        /// <summary>
        /// Return true to keep sampling, or false to stop.
        /// </summary>
        public delegate bool ReportFrequency(double ghz);
    }
}
