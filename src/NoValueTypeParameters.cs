/*
 * Rejects a parameter list that holds any value-type parameter, such as int, an enum, a struct or
 * a nullable value. All stops at the first rejection, so at most one trace is written per call.
 */
using System.Reflection;
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public class NoValueTypeParameters : IParameterFilter
{
	private readonly ILog _log;

	public NoValueTypeParameters(ILog log)
	{
		_log = log.For(this);
	}

	public bool AreAcceptable(IEnumerable<ParameterInfo> parameterInfos)
	{
		return parameterInfos.All(IsAcceptable);
	}

	public bool IsAcceptable(ParameterInfo parameterInfo)
	{
		var accepted = !parameterInfo.ParameterType.IsValueType;
		if (!accepted)
		{
			_log.This(() => "Rejected due to valuetype: " + parameterInfo.ParameterType.GetFriendlyName())
				.Trace();
		}

		return accepted;
	}
}
