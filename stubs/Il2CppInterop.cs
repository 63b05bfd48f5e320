// Stand-in for Il2CppInterop, which no registry serves: the base of every wrapped game object, with
// a pointer unique to each object, and the type handle that Resources.FindObjectsOfTypeAll takes.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        static long _last;

        public IntPtr Pointer { get; private set; }

        public Il2CppObjectBase() => NewPointer();

        internal void NewPointer() => Pointer = (IntPtr)Interlocked.Increment(ref _last);

        /// Null when the object is no T.
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Type Of<T>() => typeof(T);
    }
}
