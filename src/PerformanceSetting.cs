namespace BrilaLix.MultiInstanceManager
{
    /// <summary>
    /// The CPU and RAM presets. The count boxes select preset index 0, 1 or 2 and pass the last
    /// three names, which stand for the presets at those indexes.
    /// </summary>
    public enum PerformanceSetting
    {
        High,
        Medium,
        Low,
        Custom,
        DefaultPerformance = High,
        HighPerformance = Medium,
        MaxPerformance = Low
    }

    public enum PerformanceProperty
    {
        Cpu,
        Memory
    }
}
