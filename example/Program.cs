using System;
using NorsaRel;

namespace Example
{
    /// <summary>
    /// Prints one hardware snapshot: each item's Category, then its Detail.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            foreach (HardwareInfoItem item in HardwareDetector.GetAllHardwareInfo())
            {
                Console.WriteLine(item.Category);
                Console.WriteLine(item.Detail);
                Console.WriteLine();
            }
        }
    }
}
