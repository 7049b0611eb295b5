// Stand-in for the obfuscator's runtime hook that the shipped library called from
// BKFLibrary.Initialization.DelegateInitializer (BKFLibrary/Initialization/DelegateInitializer.cs).
// The obfuscator's runtime can't be had; this plain hook lets the library's own code build and run. It does nothing.
namespace rRFMXQVA29AmVQaTwv
{
    internal static class PY065X8Se1phVQylGy
    {
        internal static void Q2E6LBHVvcykp()
        {
        }
    }
}
