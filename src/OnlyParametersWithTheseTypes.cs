/*
 * Accepts only parameters whose types appear in the given collection, tracing the first parameter
 * that is not listed.
 */
using System.Reflection;
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public class OnlyParametersWithTheseTypes : IParameterFilter
{
	private readonly IReadOnlyCollection<Type> _types;
	private readonly ILog _log;

	public OnlyParametersWithTheseTypes(IReadOnlyCollection<Type> types, ILog log)
	{
		_types = types;
		_log = log.For(this);
	}

	public bool AreAcceptable(IEnumerable<ParameterInfo> parameterInfos)
	{
		return parameterInfos.All(IsAcceptable);
	}

	public bool IsAcceptable(ParameterInfo parameterInfo)
	{
		var type = parameterInfo.ParameterType;
		// Open generic definitions also count: IRepository<Order> passes if either
		// IRepository<Order> itself or IRepository<> is in the collection.
		var accepted = _types.Contains(type) || type.IsGenericType && _types.Contains(type.GetGenericTypeDefinition());
		if (!accepted)
		{
			_log.This(() => "Rejected because " + type.GetFriendlyName() + " is not one of these specied types").Trace();
		}

		return accepted;
	}
}
