/*
 * Accepts a parameter list only when each parameter, taken alone, is accepted by at least one
 * inner filter, so the filters act as alternatives per parameter.
 */
using System.Reflection;
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public class CombinationOf : IParameterFilter
{
	private readonly IReadOnlyCollection<IParameterFilter> _parameterFilters;
	private readonly ILog _log;

	public CombinationOf(IReadOnlyCollection<IParameterFilter> parameterFilters, ILog log)
	{
		_parameterFilters = parameterFilters;
		_log = log.For(this);
	}

	public bool AreAcceptable(IEnumerable<ParameterInfo> parameterInfos)
	{
		return parameterInfos.All(info =>
		{
			// Each filter sees a one-element array, so its rule applies to this parameter only. An
			// empty filter collection rejects every parameter, while an empty parameter list
			// passes.
			var accepted = _parameterFilters.Any(filter => filter.AreAcceptable(new[] { info }));
			if (!accepted)
			{
				_log.This(() =>
						"Rejected because none of the filter accepted the " + info.ParameterType.GetFriendlyName() + " parameter, Filters: " +
						_parameterFilters.Select(filter => filter.GetType().GetFriendlyName()).Join(", "))
					.Trace();
			}

			return accepted;
		});
	}
}
