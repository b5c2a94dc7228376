// Stand-in for the CAD host API: the host-wide helpers in namespace OblaLio.
using System.Diagnostics;

namespace OblaLio
{
    public enum ModelerImplementation { UnmanagedCpp = 1, SubD = 3 }

    public enum RenderingMode { Shaded }

    public interface IProgressTrackerTask
    {
        void Step();
        void Step(string message);
    }

    public class ProgressTrackerTask { }

    /// <summary>The host's diagnostics: reports, never ends the process.</summary>
    public static class Debug
    {
        public static void UnexpectedCase() { Trace.WriteLine("unexpected case"); }
        public static void UnexpectedCase(string message) { Trace.WriteLine("unexpected case: " + message); }
        public static void Assert(bool condition) { if (!condition) Trace.WriteLine("assertion failed"); }
        public static void WriteLine(string message) { Trace.WriteLine(message); }
    }

    /// <summary>The host's lock bookkeeping; the stand-in has nothing to track.</summary>
    public static class DisposableLock
    {
        public static void StartTryingToAcquireLock() { }
        public static void DoneTryingToAcquireLock() { }
    }
}

namespace OblaLio.Settings
{
    internal static class SettingsNamespace { }
}
