/*
 * Rejects a parameter list if any parameter's type is T or derives from or implements T. Only the
 * first offending parameter is traced, because All stops there, and an empty list passes.
 */
using System.Reflection;
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public class NoParametersAssignableFromType<T> : IParameterFilter
{
	private readonly ILog _log;

	public NoParametersAssignableFromType(ILog log)
	{
		_log = log.For(this);
	}

	public bool AreAcceptable(IEnumerable<ParameterInfo> parameterInfos)
	{
		return parameterInfos.All(IsAcceptable);
	}

	public bool IsAcceptable(ParameterInfo parameterInfo)
	{
		// IsAssignableFrom makes this a subtype test: with T as Delegate, an Action or Func
		// parameter fails, as does Delegate itself.
		var accepted = !typeof(T).IsAssignableFrom(parameterInfo.ParameterType);
		if (!accepted)
		{
			_log.This(() => "Rejected because " + parameterInfo.ParameterType.GetFriendlyName() +
					" is inherited from type " + typeof(T).GetFriendlyName())
				.Trace();
		}

		return accepted;
	}
}
