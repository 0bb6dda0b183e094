// Stand-in for the operating system's performance counters, which only Windows has: compiled in where the
// OS is not Windows, with the members the library calls. Its counters read this machine's real figures.
namespace System.Diagnostics
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>Kind of counter category.</summary>
    public enum PerformanceCounterCategoryType
    {
        /// <summary>The counters have one instance.</summary>
        SingleInstance,
    }

    /// <summary>Counters of a new category; a category made here holds none.</summary>
    public class CounterCreationDataCollection
    {
    }

    /// <summary>The OS's counter categories and those created here.</summary>
    public static class PerformanceCounterCategory
    {
        private static readonly HashSet<string> Categories = new HashSet<string> { "Processor", "Memory", "Process" };

        /// <summary>Tells whether a category exists.</summary>
        public static bool Exists(string categoryName)
        {
            lock (Categories)
            {
                return Categories.Contains(categoryName);
            }
        }

        /// <summary>Creates a category; throws when it exists.</summary>
        public static void Create(string categoryName, string categoryHelp, PerformanceCounterCategoryType categoryType, CounterCreationDataCollection counterData)
        {
            lock (Categories)
            {
                if (!Categories.Add(categoryName))
                {
                    throw new InvalidOperationException("Category exists: " + categoryName);
                }
            }
        }
    }

    /// <summary>A counter of the operating system, read live.</summary>
    public class PerformanceCounter
    {
        private readonly Func<float> read;
        private long lastBusy;
        private long lastTotal;

        /// <summary>Opens a counter; throws when there is none such.</summary>
        public PerformanceCounter(string categoryName, string counterName, string instanceName, bool readOnly)
        {
            this.read = (categoryName, counterName) switch
            {
                ("Processor", "% Processor Time") => () => this.ProcessorTime(instanceName == "_Total" ? "cpu " : $"cpu{instanceName} "),
                ("Memory", "Available MBytes") => () => long.Parse(File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemAvailable:")).Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]) / 1024,
                ("Process", "Private Bytes") => () => (instanceName == "_Total" ? Process.GetProcesses() : Process.GetProcessesByName(instanceName)).Sum(PrivateBytes),
                _ => throw new InvalidOperationException($"No counter '{counterName}' in category '{categoryName}'."),
            };
        }

        /// <summary>Reads the counter; a rate is taken since the last read.</summary>
        public float NextValue() => this.read();

        private static long PrivateBytes(Process process)
        {
            try
            {
                return process.PrivateMemorySize64;
            }
            catch (InvalidOperationException)
            {
                return 0; // The process has exited.
            }
        }

        private float ProcessorTime(string cpu)
        {
            var ticks = File.ReadLines("/proc/stat").First(l => l.StartsWith(cpu)).Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Take(8).Select(long.Parse).ToArray();
            var (total, busy) = (ticks.Sum(), ticks.Sum() - ticks[3] - ticks[4]);
            var percent = this.lastTotal == 0 || total == this.lastTotal ? 0 : 100f * (busy - this.lastBusy) / (total - this.lastTotal);
            (this.lastBusy, this.lastTotal) = (busy, total);
            return percent;
        }
    }
}
