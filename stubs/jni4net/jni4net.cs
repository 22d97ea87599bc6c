// Stand-in for jni4net's CLR library and for the JVM that calls into .NET through it, which this
// machine cannot have. It holds only the members that the generated TORVAVAN.j4n proxies use, and
// Bridge, which plays Java's side in plain .NET: it registers the proxies' natives and calls them as
// Java would. The "Java objects" behind handles are the .NET objects themselves, held by GCHandles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using net.sf.jni4net.attributes;
using net.sf.jni4net.jni;
using net.sf.jni4net.utils;

namespace java.lang {
  public class Object : IJvmProxy {
    public Object(JNIEnv env) {
    }
  }

  public class Class : Object {
    public Class(JNIEnv env) : base(env) {
    }
  }
}

namespace net.sf.jni4net.jni {
  public interface IJvmProxy {
  }

  public class JNIEnv {
    internal readonly IntPtr Pointer;
    internal Exception Pending;

    internal JNIEnv() {
      Pointer = Convertor.Ref(this);
    }

    /// <summary>
    /// Wrap reads the pointer as a GCHandle to one of these stub JNIEnv objects; in jni4net it
    /// wraps the native JNI environment pointer that the JVM passes in.
    /// </summary>
    public static JNIEnv Wrap(IntPtr envp) {
      return (JNIEnv)Convertor.Deref(envp);
    }

    /// <summary>
    /// This only records the exception. In jni4net it is raised in the JVM as a pending Java
    /// exception.
    /// </summary>
    public void ThrowExisting(Exception ex) {
      Pending = ex;
    }
  }

  public class JNINativeMethod {
    internal string JavaName;
    internal MethodInfo Method;
    internal java.lang.Class Class;

    public static JNINativeMethod Create(Type type, string javaName, string clrName, string signature) {
      return new JNINativeMethod {
        JavaName = javaName, Method = type.GetMethod(clrName, BindingFlags.Static | BindingFlags.NonPublic)
      };
    }
  }
}

namespace net.sf.jni4net.utils {
  public struct JniHandle {
    internal IntPtr Value;
  }

  public struct JniLocalHandle {
    internal IntPtr Value;
  }

  public interface IConstructionHelper {
    IJvmProxy CreateProxy(JNIEnv env);
  }

  public static class Convertor {
    internal static IntPtr Ref(object value) {
      return value == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(value));
    }

    internal static object Deref(IntPtr handle) {
      return handle == IntPtr.Zero ? null : GCHandle.FromIntPtr(handle).Target;
    }

    internal static void Free(IntPtr handle) {
      if (handle != IntPtr.Zero) {
        GCHandle.FromIntPtr(handle).Free();
      }
    }

    public static JniHandle ArrayStrongC2JString(JNIEnv env, string[] array) {
      return new JniHandle { Value = Ref(array) };
    }

    public static JniHandle ArrayPrimC2J(JNIEnv env, byte[] array) {
      return new JniHandle { Value = Ref(array) };
    }

    public static string StrongJ2CString(JNIEnv env, JniLocalHandle handle) {
      return (string)Deref(handle.Value);
    }

    public static byte[] ArrayPrimJ2Cbyte(JNIEnv env, JniLocalHandle handle) {
      return (byte[])Deref(handle.Value);
    }

    public static T StrongJp2C<T>(JNIEnv env, JniLocalHandle handle) {
      return (T)Deref(handle.Value);
    }

    public static void InitProxy(JNIEnv env, JniLocalHandle obj, object real) {
      throw new NotSupportedException("Java-side proxy objects are not modelled: only static natives are called");
    }
  }
}

namespace net.sf.jni4net.attributes {
  public class JavaProxyAttribute : Attribute {
    public readonly Type ClrType;

    public JavaProxyAttribute(Type clrType, Type staticType) {
      ClrType = clrType;
    }
  }

  public class ClrWrapperAttribute : Attribute {
    public ClrWrapperAttribute(Type clrType, Type staticType) {
    }
  }
}

namespace net.sf.jni4net {
  public static class Bridge {
    private const BindingFlags Flags = BindingFlags.Static | BindingFlags.NonPublic;
    private static readonly Dictionary<Type, Dictionary<string, JNINativeMethod>> natives =
      new Dictionary<Type, Dictionary<string, JNINativeMethod>>();

    // Registers the natives of every proxy in the assembly, under the CLR class and the Java method name.
    public static void RegisterAssembly(Assembly assembly) {
      foreach (Type type in assembly.GetTypes()) {
        JavaProxyAttribute proxy = type.GetCustomAttribute<JavaProxyAttribute>();
        if (proxy == null) {
          continue;
        }
        JNIEnv env = new JNIEnv();
        java.lang.Class cls = new java.lang.Class(env);
        type.GetMethod("InitJNI", Flags).Invoke(null, new object[] { env, cls });
        var methods = (List<JNINativeMethod>)type.GetMethod("__Init", Flags).Invoke(null, new object[] { env, cls });
        Convertor.Free(env.Pointer);
        methods.ForEach(m => m.Class = cls);
        lock (natives) {
          natives[proxy.ClrType] = methods.ToDictionary(m => m.JavaName);
        }
      }
    }

    // Calls a registered static native as Java would; an exception handed to ThrowExisting is thrown here.
    public static object CallStatic(Type clrType, string javaName, params object[] args) {
      JNINativeMethod method;
      lock (natives) {
        method = natives[clrType][javaName];
      }
      JNIEnv env = new JNIEnv();
      object[] arguments = new object[args.Length + 2];
      arguments[0] = env.Pointer;
      arguments[1] = new JniLocalHandle { Value = Convertor.Ref(method.Class) };
      for (int i = 0; i < args.Length; i++) {
        arguments[i + 2] = new JniLocalHandle { Value = Convertor.Ref(args[i]) };
      }
      try {
        object result = method.Method.Invoke(null, arguments);
        IntPtr handle = result is JniHandle jniHandle ? jniHandle.Value : IntPtr.Zero;
        object value = Convertor.Deref(handle);
        Convertor.Free(handle);
        if (env.Pending != null) {
          ExceptionDispatchInfo.Capture(env.Pending).Throw();
        }
        return value;
      } finally {
        Convertor.Free(env.Pointer);
        for (int i = 1; i < arguments.Length; i++) {
          Convertor.Free(((JniLocalHandle)arguments[i]).Value);
        }
      }
    }
  }
}
