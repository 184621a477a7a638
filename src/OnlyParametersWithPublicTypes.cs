/*
 * Rejects a parameter list if any parameter's type is not public, tracing the first one found; an
 * empty list passes.
 */
using System.Reflection;
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public class OnlyParametersWithPublicTypes : IParameterFilter
{
	private readonly ILog _log;

	public OnlyParametersWithPublicTypes(ILog log)
	{
		_log = log.For(this);
	}

	public bool AreAcceptable(IEnumerable<ParameterInfo> parameterInfos)
	{
		return parameterInfos.All(IsAcceptable);
	}

	public bool IsAcceptable(ParameterInfo parameterInfo)
	{
		// Type.IsPublic is false for nested types even when they are declared public, so a
		// parameter of a nested public class is rejected as well.
		var accepted = parameterInfo.ParameterType.IsPublic;
		if (!accepted)
		{
			_log.This(() => "Rejected because " + parameterInfo.ParameterType.GetFriendlyName() + " is not public").Trace();
		}

		return accepted;
	}
}
