// Stand-in of the Android host: the Java.* and Android.Runtime types of Mono.Android that the app calls.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        public Object() { }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
        /// <summary>
        /// Here a string becomes the private Value wrapper, which compares equal to the string and
        /// prints as it, but it is not the Java.Lang.String that Mono.Android's conversion gives.
        /// </summary>
        public static implicit operator Object(string value) => value == null ? null : new Value(value);
        internal static Object Wrap(object value) => value == null ? null : value as Object ?? new Value(value);
        // A .NET value carried where Java wants an object (strings in Tag, extras read back with Bundle.Get).
        internal sealed class Value : Object
        {
            public readonly object Data;
            public Value(object data) { Data = data; }
            public override string ToString() => Convert.ToString(Data, System.Globalization.CultureInfo.InvariantCulture);
            public override bool Equals(object obj) => obj is Value v ? Equals(Data, v.Data) : Equals(Data, obj);
            public override int GetHashCode() => Data.GetHashCode();
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }

    public sealed class Boolean : Object
    {
        private readonly bool value;
        public Boolean(bool value) { this.value = value; }
        public static Boolean True { get; } = new Boolean(true);
        public static explicit operator bool(Boolean b) => b.value;
        public override string ToString() => value ? "true" : "false";
    }

    public sealed class Integer : Object
    {
        private readonly int value;
        public Integer(int value) { this.value = value; }
        public static Integer ValueOf(int value) => new Integer(value);
        public static explicit operator int(Integer i) => i.value;
        public override string ToString() => value.ToString();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }
        public string AbsolutePath { get; }
        public override string ToString() => AbsolutePath;
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable { }

    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Android.Views
{
    // JavaCast is declared once here (not in Android.Runtime): ActionForm.cs imports Android.Views but not Android.Runtime.
    public static class JavaObjectExtensions
    {
        /// <summary>
        /// Only a plain CLR cast happens here, which throws InvalidCastException unless the object
        /// already is a TResult. Mono.Android's JavaCast checks the Java type instead and can
        /// return a new managed wrapper.
        /// </summary>
        public static TResult JavaCast<TResult>(this Android.Runtime.IJavaObject instance) where TResult : class, Android.Runtime.IJavaObject
            => (TResult)(object)instance;
    }
}

// Namespaces the app names only in `using` directives (each needs a type to exist in metadata).
namespace Java.Util { internal static class NamespaceAnchor { } }
namespace Java.Util.Zip { internal static class NamespaceAnchor { } }
namespace Java.Net { internal static class NamespaceAnchor { } }
namespace Java.Security { internal static class NamespaceAnchor { } }
namespace Java.Math { internal static class NamespaceAnchor { } }
namespace Org.Json { internal static class NamespaceAnchor { } }
namespace Android.Net.Http { internal static class NamespaceAnchor { } }
namespace Android.Systems { internal static class NamespaceAnchor { } }
namespace Android.Opengl { internal static class NamespaceAnchor { } }
namespace System.Data.SqlClient { internal static class NamespaceAnchor { } }
