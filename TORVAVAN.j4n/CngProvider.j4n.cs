/*
 * Exposes CngProvider's static certificate operations to Java through jni4net. __Init hands the
 * bridge a table that maps Java native method names and JNI descriptors to the static entry points
 * below. InitJNI records the Java class so that CngProvider_._class can return it. Each entry
 * point wraps the raw JNI environment pointer, converts the Java arguments to CLR values, calls
 * CngProvider and converts the result back. Any CLR exception is raised as a Java exception
 * instead. The constructor entry point pairs a new CngProvider with the Java object that asked for
 * it.
 */
namespace TORVAVAN
{

	// Generated from TORVAVAN.CngProvider
	public class CngProvider_
	{
		/// <summary>
		/// This stays null until InitJNI has stored the Java class, so it only gives a usable value
		/// after the bridge has registered this type.
		/// </summary>
		public new static global::java.lang.Class _class { get { return global::TORVAVAN.__CngProvider.staticClass; } }
	}

	// Generated from TORVAVAN.CngProvider
	[global::net.sf.jni4net.attributes.ClrWrapperAttribute(typeof(global::TORVAVAN.CngProvider), typeof(global::TORVAVAN.CngProvider_))]
	[global::net.sf.jni4net.attributes.JavaProxyAttribute(typeof(global::TORVAVAN.CngProvider), typeof(global::TORVAVAN.CngProvider_))]
	internal sealed class __CngProvider : global::java.lang.Object
	{
		internal static global::java.lang.Class staticClass;
		private __CngProvider(global::net.sf.jni4net.jni.JNIEnv __env) : base(__env)
		{
		}
		private static void InitJNI(global::net.sf.jni4net.jni.JNIEnv __env, global::java.lang.Class __class)
		{
			global::TORVAVAN.__CngProvider.staticClass = __class;
		}

		private static global::System.Collections.Generic.List<global::net.sf.jni4net.jni.JNINativeMethod> __Init(global::net.sf.jni4net.jni.JNIEnv __env, global::java.lang.Class __class)
		{
			var __type = typeof(global::TORVAVAN.__CngProvider);
			System.Collections.Generic.List<global::net.sf.jni4net.jni.JNINativeMethod> __methods = new System.Collections.Generic.List<global::net.sf.jni4net.jni.JNINativeMethod>();
			// Each entry names the Java method, the CLR method below that implements it, and its
			// JNI descriptor. This one takes no arguments and returns a String array. A rename or
			// signature change on either side must be mirrored here, or the binding no longer
			// matches.
			__methods.Add(global::net.sf.jni4net.jni.JNINativeMethod.Create(__type, "LoadCerts", "LoadCerts0", "()[Ljava/lang/String;"));
			__methods.Add(global::net.sf.jni4net.jni.JNINativeMethod.Create(__type, "GetCertByAlias", "GetCertByAlias1", "(Ljava/lang/String;)[B"));
			// In this descriptor a String alias and a byte array hash go in, and a byte array
			// comes out.
			__methods.Add(global::net.sf.jni4net.jni.JNINativeMethod.Create(__type, "SignFileHash", "SignFileHash2", "(Ljava/lang/String;[B)[B"));
			__methods.Add(global::net.sf.jni4net.jni.JNINativeMethod.Create(__type, "__ctorCngProvider0", "__ctorCngProvider0", "(Lnet/sf/jni4net/inj/IClrProxy;)V"));
			return __methods;
		}
		
		private static unsafe global::net.sf.jni4net.utils.JniHandle LoadCerts0(global::System.IntPtr __envp, global::net.sf.jni4net.utils.JniLocalHandle __class)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.Wrap(__envp);
			global::net.sf.jni4net.utils.JniHandle __return;
			__return = default(global::net.sf.jni4net.utils.JniHandle);
			try
			{
				// If CngProvider.LoadCerts throws, __return keeps its default handle and the
				// exception is raised on the Java side.
				__return = global::net.sf.jni4net.utils.Convertor.ArrayStrongC2JString(__env, global::TORVAVAN.CngProvider.LoadCerts());
			}
			catch (global::System.Exception __ex)
			{
				__env.ThrowExisting(__ex);
			}
			return __return;
		}
		
		private static unsafe global::net.sf.jni4net.utils.JniHandle GetCertByAlias1(global::System.IntPtr __envp, global::net.sf.jni4net.utils.JniLocalHandle __class, global::net.sf.jni4net.utils.JniLocalHandle alias)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.Wrap(__envp);
			global::net.sf.jni4net.utils.JniHandle __return;
			__return = default(global::net.sf.jni4net.utils.JniHandle);
			try
			{
				// The Java alias becomes a CLR string before the lookup, and the returned byte
				// array is turned back into a Java byte array.
				__return = global::net.sf.jni4net.utils.Convertor.ArrayPrimC2J(__env, global::TORVAVAN.CngProvider.GetCertByAlias(global::net.sf.jni4net.utils.Convertor.StrongJ2CString(__env, alias)));
			}
			catch (global::System.Exception __ex)
			{
				__env.ThrowExisting(__ex);
			}
			return __return;
		}
		
		private static unsafe global::net.sf.jni4net.utils.JniHandle SignFileHash2(global::System.IntPtr __envp, global::net.sf.jni4net.utils.JniLocalHandle __class, global::net.sf.jni4net.utils.JniLocalHandle alias, global::net.sf.jni4net.utils.JniLocalHandle hash)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.Wrap(__envp);
			global::net.sf.jni4net.utils.JniHandle __return;
			__return = default(global::net.sf.jni4net.utils.JniHandle);
			try
			{
				// Both arguments are converted before SignFileHash runs, so an exception during
				// conversion also ends in the catch below.
				__return = global::net.sf.jni4net.utils.Convertor.ArrayPrimC2J(__env, global::TORVAVAN.CngProvider.SignFileHash(global::net.sf.jni4net.utils.Convertor.StrongJ2CString(__env, alias), global::net.sf.jni4net.utils.Convertor.ArrayPrimJ2Cbyte(__env, hash)));
			}
			catch (global::System.Exception __ex)
			{
				__env.ThrowExisting(__ex);
			}
			return __return;
		}
		
		private static unsafe void __ctorCngProvider0(global::System.IntPtr __envp, global::net.sf.jni4net.utils.JniLocalHandle __class, global::net.sf.jni4net.utils.JniLocalHandle __obj)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.Wrap(__envp);
			try
			{
				global::TORVAVAN.CngProvider __real = new global::TORVAVAN.CngProvider();
				// Links the Java object passed in __obj to the new CLR instance, so later calls on
				// that Java object reach this CngProvider.
				global::net.sf.jni4net.utils.Convertor.InitProxy(__env, __obj, __real);
			}
			catch (global::System.Exception __ex)
			{
				__env.ThrowExisting(__ex);
			}
		}

		/// <summary>
		/// Lets the bridge create CLR-side wrappers for Java objects of this class through the
		/// private constructor.
		/// </summary>
		internal sealed class ContructionHelper : global::net.sf.jni4net.utils.IConstructionHelper
		{
			
			public global::net.sf.jni4net.jni.IJvmProxy CreateProxy(global::net.sf.jni4net.jni.JNIEnv __env)
			{
				return new global::TORVAVAN.__CngProvider(__env);
			}
		}
	}
}
