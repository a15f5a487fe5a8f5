// Plain stand-in of the native product-data core: its heap. Every native object of the core lives in
// unmanaged memory (from C.clnew, Module1.malloc or the core itself) and the managed object that does
// the work is kept in a table under that address. All the deleters the callers use end here.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnmanagedLib
{
    public static unsafe class NativeHeap
    {
        private static readonly object s_lock = new object();
        private static readonly Dictionary<IntPtr, object> s_objects = new Dictionary<IntPtr, object>();

        public static void* alloc(ulong size)
        {
            long n = (long)Math.Max(size, 1UL);
            IntPtr p = Marshal.AllocHGlobal((IntPtr)n);
            byte* b = (byte*)p;
            for (long i = 0; i < n; i++) b[i] = 0;
            return (void*)p;
        }

        public static void* realloc(void* p, ulong size)
        {
            if (p == null) return alloc(size);
            return (void*)Marshal.ReAllocHGlobal((IntPtr)p, (IntPtr)(long)Math.Max(size, 1UL));
        }

        /// <summary>Ends the object living at p (if any) and frees the memory.</summary>
        public static void free(void* p)
        {
            if (p == null) return;
            release(p);
            Marshal.FreeHGlobal((IntPtr)p);
        }

        /// <summary>Ends the object living at p (if any); the memory stays.</summary>
        public static void release(void* p)
        {
            object o;
            lock (s_lock)
            {
                if (!s_objects.TryGetValue((IntPtr)p, out o)) return;
                s_objects.Remove((IntPtr)p);
            }
            IDisposable d = o as IDisposable;
            if (d != null) d.Dispose();
        }

        public static void attach(void* p, object o)
        {
            release(p);
            lock (s_lock) s_objects[(IntPtr)p] = o;
        }

        public static T get<T>(void* p) where T : class
        {
            if (p == null) return null;
            object o;
            lock (s_lock) s_objects.TryGetValue((IntPtr)p, out o);
            return o as T;
        }

        /// <summary>A new zero-terminated wide string in unmanaged memory.</summary>
        public static char* wstr(string s)
        {
            if (s == null) s = "";
            char* w = (char*)alloc((ulong)(s.Length + 1) * 2);
            for (int i = 0; i < s.Length; i++) w[i] = s[i];
            w[s.Length] = '\0';
            return w;
        }

        public static string str(char* w)
        {
            return w == null ? null : new string(w);
        }
    }
}

namespace QpdCore
{
    using UnmanagedLib;

    /// <summary>
    /// Base of the managed objects behind the native pointers: keeps the memory it hands out (strings,
    /// records) and frees it when the object ends.
    /// </summary>
    internal abstract unsafe class NativeObject : IDisposable
    {
        private readonly Dictionary<string, IntPtr> m_strings = new Dictionary<string, IntPtr>();
        private readonly List<IntPtr> m_owned = new List<IntPtr>();

        /// <summary>The same text gives the same pointer while the object lives.</summary>
        public char* wstr(string s)
        {
            if (s == null) return null;
            IntPtr p;
            if (!m_strings.TryGetValue(s, out p))
            {
                p = (IntPtr)NativeHeap.wstr(s);
                m_strings[s] = p;
            }
            return (char*)p;
        }

        /// <summary>Memory (with an object in it or not) that ends with this object.</summary>
        public void* own(void* p)
        {
            m_owned.Add((IntPtr)p);
            return p;
        }

        public void* ownNew(ulong size, object o)
        {
            void* p = own(NativeHeap.alloc(size));
            if (o != null) NativeHeap.attach(p, o);
            return p;
        }

        public void disown(void* p)
        {
            if (m_owned.Remove((IntPtr)p)) NativeHeap.free(p);
        }

        protected virtual void end() { }

        public void Dispose()
        {
            end();
            foreach (IntPtr p in m_owned) NativeHeap.free((void*)p);
            m_owned.Clear();
            foreach (IntPtr p in m_strings.Values) NativeHeap.free((void*)p);
            m_strings.Clear();
        }
    }
}

/// <summary>The C++ operators new and delete as TorviLix calls them.</summary>
public static unsafe class C
{
    public static void* clnew(ulong size)
    {
        return UnmanagedLib.NativeHeap.alloc(size);
    }

    public static void cldelete(void* p)
    {
        UnmanagedLib.NativeHeap.free(p);
    }
}
