/*
 * Builds the default constructor selector by chaining filters. A parameter must not be a value
 * type or a delegate, its type must be public, and it must be either an IEnumerable<> or a
 * registered type.
 */
using System.Reflection;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public class SelectConstructorBootstrap : IConstructorSelector
{
	private readonly IConstructorSelector _instance;

	public SelectConstructorBootstrap(IReadOnlyCollection<Type> registeredTypes, ILog log)
	{
		// The registered-type check logs to a no-op log, but CombinationOf still traces any
		// parameter that neither branch accepted.
		_instance = new SelectConstructorWithTheMostParametersWithParameterFilters(
			new MultiParameterFilter(new IParameterFilter[]
			{
				new NoValueTypeParameters(log),
				new NoParametersAssignableFromType<Delegate>(log),
				new OnlyParametersWithPublicTypes(log),
				new CombinationOf(new IParameterFilter[]
				{
					new EnumerablesAreAlwaysWelcome(),
					new OnlyParametersWithTheseTypes(registeredTypes, new NullObjectLog())
				}, log)
			}), log);
	}

	public ConstructorInfo Select(Type type)
	{
		return _instance.Select(type);
	}
}

public class EnumerablesAreAlwaysWelcome : IParameterFilter
{
	public bool AreAcceptable(IEnumerable<ParameterInfo> parameterInfos)
	{
		// Matches parameters declared exactly as IEnumerable<T>; arrays, IList<T> or
		// IReadOnlyCollection<T> must pass the registered-type check instead.
		return parameterInfos.All(info =>
								info.ParameterType.IsGenericType &&
								info.ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>));
	}
}
