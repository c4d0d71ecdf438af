// Stand-in of the Android host: the Java.* and Android.Runtime types of Mono.Android that the app calls.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { }
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
        public static implicit operator Object(string value) => value == null ? null : new Value(value);
        internal static Object Wrap(object value) => value == null ? null : value as Object ?? new Value(value);
        internal static object Unwrap(Object value) => value is Value v ? v.Data : value;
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
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public sealed class Boolean : Object
    {
        private readonly bool value;
        public Boolean(bool value) { this.value = value; }
        public static Boolean True { get; } = new Boolean(true);
        public static Boolean False { get; } = new Boolean(false);
        public bool BooleanValue() => value;
        public static explicit operator bool(Boolean b) => b.value;
        public override string ToString() => value ? "true" : "false";
    }

    public sealed class Integer : Object
    {
        private readonly int value;
        public Integer(int value) { this.value = value; }
        public static Integer ValueOf(int value) => new Integer(value);
        public int IntValue() => value;
        public static explicit operator int(Integer i) => i.value;
        public override string ToString() => value.ToString();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }
        public File(File dir, string name) { AbsolutePath = System.IO.Path.Combine(dir.AbsolutePath, name); }
        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
        public string Name => System.IO.Path.GetFileName(AbsolutePath);
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);
        public bool Delete() { if (!System.IO.File.Exists(AbsolutePath)) return false; System.IO.File.Delete(AbsolutePath); return true; }
        public bool Mkdirs() { System.IO.Directory.CreateDirectory(AbsolutePath); return true; }
        public long Length() => System.IO.File.Exists(AbsolutePath) ? new System.IO.FileInfo(AbsolutePath).Length : 0;
        public override string ToString() => AbsolutePath;
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
        public bool DoNotGenerateAcw { get; set; }
    }
}

namespace Android.Views
{
    // JavaCast is declared once here (not in Android.Runtime): ActionForm.cs imports Android.Views but not Android.Runtime.
    public static class JavaObjectExtensions
    {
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
namespace System.Json { internal static class NamespaceAnchor { } }
namespace ModernHttpClient { internal static class NamespaceAnchor { } }
namespace Yandex.Metrica { internal static class NamespaceAnchor { } }
namespace AppsFlyerXamarin { internal static class NamespaceAnchor { } }
namespace System.Data.SqlClient { internal static class NamespaceAnchor { } }
