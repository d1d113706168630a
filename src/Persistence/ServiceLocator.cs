using System;
using System.Collections.Generic;

namespace Persistence
{
	/// <summary>
	/// Service locator: one instance of each service, made on first use.
	/// </summary>
	public class ServiceLocator
	{
		static readonly ServiceLocator instance = new ServiceLocator();
		readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public static ServiceLocator Instance()
		{
			return instance;
		}

		/// <summary>
		/// The first Get of a type makes it with its parameterless constructor and stores it. Later
		/// Gets return that same object.
		/// </summary>
		public T Get<T>() where T : new()
		{
			object service;
			if (!services.TryGetValue(typeof(T), out service))
				services[typeof(T)] = service = new T();
			return (T)service;
		}
	}
}
