/*
 * Exposes SignUsingCertificate.SignData to Java through jni4net. __Init registers one native
 * method, and InitJNI stores the Java class for SignUsingCertificate_._class. SignData0 converts
 * the arguments, calls the CLR method, and hands the result or any exception back to Java.
 */
namespace TORVAVAN
{

	// Generated from TORVAVAN.SignUsingCertificate
	public class SignUsingCertificate_
	{
		public new static global::java.lang.Class _class { get { return global::TORVAVAN.__SignUsingCertificate.staticClass; } }
	}

	// Generated from TORVAVAN.SignUsingCertificate
	[global::net.sf.jni4net.attributes.JavaProxyAttribute(typeof(global::TORVAVAN.SignUsingCertificate), typeof(global::TORVAVAN.SignUsingCertificate_))]
	[global::net.sf.jni4net.attributes.ClrWrapperAttribute(typeof(global::TORVAVAN.SignUsingCertificate), typeof(global::TORVAVAN.SignUsingCertificate_))]
	internal sealed class __SignUsingCertificate : global::java.lang.Object
	{
		internal static global::java.lang.Class staticClass;
		private __SignUsingCertificate(global::net.sf.jni4net.jni.JNIEnv __env) : base(__env)
		{
		}
		private static void InitJNI(global::net.sf.jni4net.jni.JNIEnv __env, global::java.lang.Class __class)
		{
			global::TORVAVAN.__SignUsingCertificate.staticClass = __class;
		}

		private static global::System.Collections.Generic.List<global::net.sf.jni4net.jni.JNINativeMethod> __Init(global::net.sf.jni4net.jni.JNIEnv __env, global::java.lang.Class __class)
		{
			var __type = typeof(global::TORVAVAN.__SignUsingCertificate);
			System.Collections.Generic.List<global::net.sf.jni4net.jni.JNINativeMethod> __methods = new System.Collections.Generic.List<global::net.sf.jni4net.jni.JNINativeMethod>();
			// The descriptor types the certificate and PIN as system/Object, the Java-side proxy
			// type for CLR objects. Java callers therefore pass proxies of a CLR certificate and
			// SecureString rather than plain Java values.
			__methods.Add(global::net.sf.jni4net.jni.JNINativeMethod.Create(__type, "SignData", "SignData0", "(Lsystem/Object;[BLsystem/Object;)[B"));
			return __methods;
		}
		
		private static unsafe global::net.sf.jni4net.utils.JniHandle SignData0(global::System.IntPtr __envp, global::net.sf.jni4net.utils.JniLocalHandle __class, global::net.sf.jni4net.utils.JniLocalHandle certificate, global::net.sf.jni4net.utils.JniLocalHandle hash, global::net.sf.jni4net.utils.JniLocalHandle pin)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.Wrap(__envp);
			global::net.sf.jni4net.utils.JniHandle __return;
			__return = default(global::net.sf.jni4net.utils.JniHandle);
			try
			{
				// StrongJp2C unwraps each proxy into the X509Certificate and SecureString that
				// SignData expects. The hash is converted from a Java byte array in the same way
				// as in the CngProvider bridge.
				__return = global::net.sf.jni4net.utils.Convertor.ArrayPrimC2J(__env, global::TORVAVAN.SignUsingCertificate.SignData(global::net.sf.jni4net.utils.Convertor.StrongJp2C<global::System.Security.Cryptography.X509Certificates.X509Certificate>(__env, certificate), global::net.sf.jni4net.utils.Convertor.ArrayPrimJ2Cbyte(__env, hash), global::net.sf.jni4net.utils.Convertor.StrongJp2C<global::System.Security.SecureString>(__env, pin)));
			}
			catch (global::System.Exception __ex)
			{
				__env.ThrowExisting(__ex);
			}
			// Holds the signature as a Java byte array, or the default handle when an exception
			// was passed on to Java.
			return __return;
		}

		/// <summary>
		/// Builds CLR wrappers around Java objects of this class for the bridge.
		/// </summary>
		internal sealed class ContructionHelper : global::net.sf.jni4net.utils.IConstructionHelper
		{
			
			public global::net.sf.jni4net.jni.IJvmProxy CreateProxy(global::net.sf.jni4net.jni.JNIEnv __env)
			{
				return new global::TORVAVAN.__SignUsingCertificate(__env);
			}
		}
	}
}
