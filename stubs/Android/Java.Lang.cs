// Stand-in for the Android host (Mono.Android), namespace Java.Lang: the root object of every Android type,
// character sequences, class handles, Throwable and the two system calls the Android projects make.
using System;
using Android.Host;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// A Java array passes where one object is expected, e.g. a Uri[] handed to
        /// IValueCallback.OnReceiveValue.
        /// </summary>
        public static implicit operator Object(Object[] value)
        {
            return value == null ? null : new Android.Runtime.JavaArray(value);
        }
    }

    public interface ICharSequence
    {
        int Length();
        char CharAt(int index);
        string ToString();
    }

    public sealed class Class : Object
    {
        private Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public static Class FromType(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            return new Class(type);
        }

        public override string ToString()
        {
            return "class " + Type.FullName;
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Throwable
    {
    }

    public static class JavaSystem
    {
        /// <summary>
        /// The host decides what ending the process means; the request is handed to it.
        /// </summary>
        public static void Exit(int status)
        {
            AndroidHost.RequestExit(status);
        }

        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
