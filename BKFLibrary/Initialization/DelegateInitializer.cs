using System;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace BKFLibrary.Initialization
{
    /// <summary>
    /// Provides initilization control
    /// </summary>
    internal class DelegateInitializer
    {
        /// <summary>
        /// Represents the reference to the assembly manifest module of the current assembly.
        /// </summary>
        internal static Module ManifestModule;
        /// <summary>
        /// Represents the delegate signature of a core method.
        /// </summary>
        internal delegate void CoreMethodDelegate(object o);
        /// <summary>
        /// Binds every field of the type with the given token to a delegate of that type over the method resolved from the field's metadata token.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeDelegates(int typemdt)
        {
            // 33554432 is 0x02000000, the TypeDef table tag of a metadata token. A row index of 5
            // therefore resolves token 0x02000005.
            var klass = ManifestModule.ResolveType(33554432 + typemdt);
            // GetFields() with no binding flags returns only public fields. Each one must be
            // static, because SetValue below passes a null target.
            foreach (var field in klass.GetFields())
            {
                // A field token is 0x04xxxxxx, so adding 100663296 (0x06000000) gives 0x0Axxxxxx.
                // For example, 0x04000007 becomes 0x0A000007, a MemberRef token with the same row
                // number. The cast throws if that token resolves to a constructor.
                var method = (MethodInfo)ManifestModule.ResolveMethod(field.MetadataToken + 100663296);
                // CreateDelegate throws unless klass is a delegate type and the method is static
                // with a matching signature.
                field.SetValue(null, Delegate.CreateDelegate(klass, method));
            }
        }
        /// <summary>
        /// A reference to the constructor method ensures that the constructor is initilized before the class is used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DelegateInitializer()
        {
            // This runs on every instantiation, after the static constructor has already made the
            // same call once.
            rRFMXQVA29AmVQaTwv.PY065X8Se1phVQylGy.Q2E6LBHVvcykp();
        }
        /// <summary>
        /// Runs the initialization and stores the manifest module of the current assembly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static DelegateInitializer()
        {
            // ManifestModule is still null while this call runs. Anything that reaches
            // InitializeDelegates before the next line would fail.
            rRFMXQVA29AmVQaTwv.PY065X8Se1phVQylGy.Q2E6LBHVvcykp();
            ManifestModule = typeof(DelegateInitializer).Assembly.ManifestModule;
        }
    }
}
