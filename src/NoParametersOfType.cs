/*
 * Rejects a parameter list if any parameter is declared with exactly type T, tracing the first
 * such parameter.
 */
using System.Reflection;
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public class NoParametersOfType<T> : IParameterFilter
{
	private readonly ILog _log;

	public NoParametersOfType(ILog log)
	{
		_log = log.For(this);
	}

	public bool AreAcceptable(IEnumerable<ParameterInfo> parameterInfos)
	{
		return parameterInfos.All(IsAcceptable);
	}

	public bool IsAcceptable(ParameterInfo parameterInfo)
	{
		// This is exact equality, so subtypes pass: with T as object, a string parameter is
		// accepted and only an object parameter fails.
		var accepted = typeof(T) != parameterInfo.ParameterType;
		if (!accepted)
		{
			_log.This(() =>
					"Rejected because " + parameterInfo.ParameterType.GetFriendlyName() + " is of type " + typeof(T).GetFriendlyName())
				.Trace();
		}

		return accepted;
	}
}
