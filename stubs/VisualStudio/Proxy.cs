// Stand-in for the Visual Studio host (not Visual Studio): makes one of the plain host objects
// look like the host's automation interface that the add-in asks for. Each call on the interface
// is forwarded to the like-named member of the plain object.
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudioStub
{
	/// <summary>
	/// Base of the plain host objects; each one is handed to the add-in through its own proxy.
	/// </summary>
	public abstract class HostObject
	{
		private object proxy;

		/// <summary>The interface this object stands for.</summary>
		protected abstract Type Face { get; }

		/// <summary>The transparent proxy the add-in sees.</summary>
		public object AsInterface
		{
			get
			{
				if (proxy == null)
				{
					proxy = new Proxy(this, Face).GetTransparentProxy();
				}
				return proxy;
			}
		}
	}

	public class Proxy : RealProxy, IRemotingTypeInfo
	{
		private readonly HostObject target;

		public Proxy(HostObject target, Type face) : base(face)
		{
			this.target = target;
			TypeName = face.FullName;
		}

		public string TypeName { get; set; }

		/// <summary>Any interface cast is allowed; a missing member fails when it is called.</summary>
		public bool CanCastTo(Type fromType, object o)
		{
			return fromType.IsInterface || fromType == typeof(object);
		}

		/// <summary>Returns the plain host object behind a proxy, null for a missing argument, or the value itself.</summary>
		public static object Unwrap(object value)
		{
			if (value == Type.Missing)
			{
				return null;
			}
			if (value != null && RemotingServices.IsTransparentProxy(value))
			{
				Proxy proxy = RemotingServices.GetRealProxy(value) as Proxy;
				if (proxy != null)
				{
					return proxy.target;
				}
			}
			return value;
		}

		/// <summary>Returns the proxy of a plain host object, or the value itself.</summary>
		public static object Wrap(object value)
		{
			HostObject host = value as HostObject;
			return host != null ? host.AsInterface : value;
		}

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			object[] args = new object[call.ArgCount];
			for (int i = 0; i < args.Length; i++)
			{
				args[i] = Unwrap(call.GetArg(i));
			}
			MethodInfo method = null;
			foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (m.Name == call.MethodName && m.GetParameters().Length == args.Length)
				{
					method = m;
					break;
				}
			}
			if (method == null)
			{
				return new ReturnMessage(new NotImplementedException("The Visual Studio stand-in has no " + call.MethodName), call);
			}
			try
			{
				object result = Wrap(method.Invoke(target, args));
				for (int i = 0; i < args.Length; i++)
				{
					args[i] = Wrap(args[i]);
				}
				return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
			}
			catch (TargetInvocationException ex)
			{
				return new ReturnMessage(ex.InnerException, call);
			}
		}
	}
}
