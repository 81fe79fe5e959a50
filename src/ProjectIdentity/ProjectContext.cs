/*
 * Holds one project key for the whole process in a static field that starts as the empty string.
 * SetProjectKey stores a value only while the field is still empty, so the first call that changes
 * it wins and later calls have no effect. GetProjectKey returns the empty string until then.
 */
using System;
using System.Runtime.CompilerServices;
using Startup;

namespace ProjectIdentity
{
    sealed class ProjectContext
    {
        static internal String CurrentProjectKey;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String GetProjectKey()
        {
            return CurrentProjectKey;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetProjectKey(String key)
        {
            if (CurrentProjectKey == string.Empty)
                CurrentProjectKey = key;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProjectContext()
        {
            Bootstrap.Touch();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ProjectContext()
        {
            Bootstrap.Touch();
            CurrentProjectKey = string.Empty;
        }
    }
}
