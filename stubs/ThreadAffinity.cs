// Stands in for Thread.SetProcessorAffinity, a member that only the Xbox 360's .NET Compact
// Framework has (it pins a thread to a hardware thread). Here the operating system schedules
// threads itself, so it does nothing.
namespace System.Threading
{
    public static class ThreadAffinityExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, int[] processors)
        {
        }
    }
}
