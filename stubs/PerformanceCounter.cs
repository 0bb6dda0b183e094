// Stand-in for the operating system's performance counters, which only Windows has. It is compiled
// into the library only where the OS is not Windows, and holds only the members the library calls.
// Its counters read this machine's real figures from /proc and System.Diagnostics.Process.
namespace System.Diagnostics
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>Kind of performance counter category.</summary>
    public enum PerformanceCounterCategoryType
    {
        /// <summary>The category's counters have one instance.</summary>
        SingleInstance,
    }

    /// <summary>Counter definitions of a new category; a category made here holds no counters.</summary>
    public class CounterCreationDataCollection
    {
    }

    /// <summary>The operating system's counter categories, and those created in this process.</summary>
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

        /// <summary>Creates a category; it throws when the category exists.</summary>
        public static void Create(string categoryName, string categoryHelp, PerformanceCounterCategoryType categoryType, CounterCreationDataCollection counterData)
        {
            lock (Categories)
            {
                if (!Categories.Add(categoryName))
                {
                    throw new InvalidOperationException("Category already exists: " + categoryName);
                }
            }
        }
    }

    /// <summary>A counter of the operating system, read live from this machine.</summary>
    public class PerformanceCounter
    {
        private readonly Func<float> read;
        private long lastBusy;
        private long lastTotal;

        /// <summary>Initializes a new instance of the <see cref="PerformanceCounter"/> class; it throws when the counter does not exist.</summary>
        public PerformanceCounter(string categoryName, string counterName, string instanceName, bool readOnly)
        {
            this.read = (categoryName, counterName) switch
            {
                ("Processor", "% Processor Time") => () => this.ProcessorTime(instanceName),
                ("Memory", "Available MBytes") => () => MemoryInfo("MemAvailable") / 1024,
                ("Process", "Private Bytes") => () => SumProcesses(instanceName, process => process.PrivateMemorySize64),
                ("Process", "Working Set") => () => SumProcesses(instanceName, process => process.WorkingSet64),
                _ => throw new InvalidOperationException($"Counter '{counterName}' does not exist in category '{categoryName}'."),
            };
        }

        /// <summary>Reads the counter; a rate counter gives its rate since the last read, and 0 on the first.</summary>
        public float NextValue() => this.read();

        private static long MemoryInfo(string key)
        {
            var line = File.ReadLines("/proc/meminfo").First(l => l.StartsWith(key + ":"));
            return long.Parse(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);
        }

        private static float SumProcesses(string instanceName, Func<Process, long> value)
        {
            long sum = 0;
            foreach (var process in instanceName == "_Total" ? Process.GetProcesses() : Process.GetProcessesByName(instanceName))
            {
                try
                {
                    sum += value(process);
                }
                catch (InvalidOperationException)
                {
                    // The process has exited.
                }
            }

            return sum;
        }

        private float ProcessorTime(string instanceName)
        {
            var cpu = instanceName == "_Total" ? "cpu " : "cpu" + instanceName + " ";
            var ticks = File.ReadLines("/proc/stat").First(l => l.StartsWith(cpu))
                .Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Take(8).Select(long.Parse).ToArray();
            var total = ticks.Sum();
            var busy = total - ticks[3] - ticks[4];
            var percent = this.lastTotal == 0 || total == this.lastTotal ? 0 : 100f * (busy - this.lastBusy) / (total - this.lastTotal);
            this.lastBusy = busy;
            this.lastTotal = total;
            return percent;
        }
    }
}
