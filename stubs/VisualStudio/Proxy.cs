// Stand-in for the COM objects Visual Studio hands an add-in (EnvDTE, CommandBars): not Visual
// Studio, a plain replacement so the add-in runs.
//
// Each interface the add-in calls is answered by a Proxy: a RealProxy whose Invoke forwards the
// call to the same-named public member of a plain class (property accessors as get_X/set_X,
// COM parameterized properties such as Item(...) as methods, events as add_X/remove_X of a
// plain C# event). A member the plain class does not have answers NotImplementedException.
// A plain class names the interfaces it stands in for with [StandIn]; a plain object that a
// forwarded call returns is handed out as its proxy, and a proxy passed in is handed to the
// plain member as its plain object where the member asks for the plain class.
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudio
{
	/// <summary>The interfaces a plain class stands in for; the first one is the proxy's type.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class StandInAttribute : Attribute
	{
		public readonly Type[] Interfaces;
		public StandInAttribute(params Type[] interfaces) { Interfaces = interfaces; }
	}

	public sealed class Proxy : RealProxy, IRemotingTypeInfo
	{
		// One proxy per plain object, so an object the add-in uses as a key comes back the same.
		static readonly ConditionalWeakTable<object, Proxy> proxies = new ConditionalWeakTable<object, Proxy>();

		/// <summary>The plain object the calls go to.</summary>
		public readonly object Target;
		readonly Type[] interfaces;
		readonly object transparent;
		string type_name;

		Proxy(object target, Type[] interfaces) : base(interfaces[0])
		{
			Target = target;
			this.interfaces = interfaces;
			type_name = interfaces[0].FullName;
			transparent = GetTransparentProxy();
		}

		/// <summary>The proxy of a plain object whose class has [StandIn] (null for null).</summary>
		public static object Wrap(object plain)
		{
			if (plain == null || RemotingServices.IsTransparentProxy(plain))
				return plain;
			StandInAttribute a = (StandInAttribute)Attribute.GetCustomAttribute(plain.GetType(), typeof(StandInAttribute));
			if (a == null)
				throw new ArgumentException(plain.GetType().Name + " stands in for no interface");
			lock (proxies)
			{
				Proxy p;
				if (!proxies.TryGetValue(plain, out p))
				{
					p = new Proxy(plain, a.Interfaces);
					proxies.Add(plain, p);
				}
				return p.transparent;
			}
		}

		public static T Wrap<T>(object plain) where T : class
		{
			return (T)Wrap(plain);
		}

		/// <summary>An enumerator of the items' proxies: what a collection's GetEnumerator hands out.</summary>
		public static IEnumerator WrapEach(IEnumerable items)
		{
			ArrayList proxies = new ArrayList();
			foreach (object o in items)
				proxies.Add(Wrap(o));
			return proxies.GetEnumerator();
		}

		/// <summary>The plain object behind a proxy; anything else as it is.</summary>
		public static object Unwrap(object o)
		{
			if (o != null && RemotingServices.IsTransparentProxy(o))
			{
				Proxy p = RemotingServices.GetRealProxy(o) as Proxy;
				if (p != null)
					return p.Target;
			}
			return o;
		}

		static bool IsStandIn(object o)
		{
			return o != null && !RemotingServices.IsTransparentProxy(o) && Attribute.IsDefined(o.GetType(), typeof(StandInAttribute));
		}

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			MethodBase method = call.MethodBase;
			object[] args = (object[])call.Args.Clone();
			try
			{
				object ret;
				if (method.DeclaringType == typeof(object))
					ret = InvokeObjectMethod(method.Name, args);
				else
				{
					MethodInfo target = Find(method.Name, args);
					if (target == null)
						throw new NotImplementedException("The Visual Studio stand-in has no " + method.DeclaringType.Name + "." + method.Name + ".");
					ParameterInfo[] ps = target.GetParameters();
					for (int i = 0; i < args.Length; i++)
						if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i]))
							args[i] = Unwrap(args[i]);
					ret = target.Invoke(Target, args);
					for (int i = 0; i < args.Length; i++)
						if (IsStandIn(args[i]))
							args[i] = Wrap(args[i]);
				}
				if (IsStandIn(ret))
					ret = Wrap(ret);
				return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
			}
			catch (TargetInvocationException e)
			{
				return new ReturnMessage(e.InnerException, call);
			}
			catch (Exception e)
			{
				return new ReturnMessage(e, call);
			}
		}

		object InvokeObjectMethod(string name, object[] args)
		{
			switch (name)
			{
			case "Equals": return ReferenceEquals(Target, Unwrap(args[0]));
			case "GetHashCode": return RuntimeHelpers.GetHashCode(Target);
			case "ToString": return Target.ToString();
			case "GetType": return interfaces[0];
			}
			throw new NotImplementedException("The Visual Studio stand-in has no Object." + name + ".");
		}

		/// <summary>The plain class's public member of that name and parameter count that takes the arguments.</summary>
		MethodInfo Find(string name, object[] args)
		{
			MethodInfo found = null;
			foreach (MethodInfo m in Target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (m.Name != name)
					continue;
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length != args.Length)
					continue;
				bool fits = true;
				for (int i = 0; i < ps.Length && fits; i++)
				{
					Type t = ps[i].ParameterType.IsByRef ? ps[i].ParameterType.GetElementType() : ps[i].ParameterType;
					if (args[i] == null)
						fits = !t.IsValueType;
					else
						fits = t.IsInstanceOfType(args[i]) || t.IsInstanceOfType(Unwrap(args[i]));
				}
				if (fits)
					return m;
				if (found == null)
					found = m;
			}
			return found;
		}

		public string TypeName
		{
			get { return type_name; }
			set { type_name = value; }
		}

		public bool CanCastTo(Type type, object o)
		{
			foreach (Type t in interfaces)
				if (type.IsAssignableFrom(t))
					return true;
			return false;
		}
	}
}
