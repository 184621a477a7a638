/*
 * Accepts a parameter list only when every inner filter accepts the whole list, stopping at the
 * first filter that rejects it. With no inner filters, everything passes.
 */
using System.Reflection;

namespace Lantenix.Common.Ioc.AspNetCore;

public class MultiParameterFilter : IParameterFilter
{
	private readonly IReadOnlyCollection<IParameterFilter> _parameterFilters;

	public MultiParameterFilter(IReadOnlyCollection<IParameterFilter> parameterFilters)
	{
		_parameterFilters = parameterFilters;
	}

	public bool AreAcceptable(IEnumerable<ParameterInfo> parameterInfos)
	{
		return _parameterFilters.All(filter => filter.AreAcceptable(parameterInfos));
	}
}
