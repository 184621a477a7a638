/*
 * Sorts public constructors from most to fewest parameters, traces each candidate, and returns the
 * first one whose parameter list the filter accepts. Any failure, including no acceptable
 * constructor, is logged as an error and thrown again as an ApplicationException that wraps it.
 */
using System.Reflection;
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public class SelectConstructorWithTheMostParametersWithParameterFilters : IConstructorSelector
{
	private readonly IParameterFilter _filter;
	private readonly ILog _log;

	public SelectConstructorWithTheMostParametersWithParameterFilters(IParameterFilter filter, ILog log)
	{
		_filter = filter;
		_log = log.For(this);
	}

	public ConstructorInfo Select(Type type)
	{
		return Try(() =>
				type.GetConstructors()
					.Select(x => x.Combine(x.GetParameters()))
					.OrderByDescending(x => x.Item1.GetParameters().Length)
					.Select(x => x.With(LogTry))
					.Where(x => _filter.AreAcceptable(x.Item2)).Select(x => x.Item1).First(),
			ex =>
				{
					_log.This(() => "Tried to find a constructor for " + type.GetFriendlyName() + ", but failed").WithException(ex).Error();
					// This handler always throws, so the ApplicationException replaces the
					// original exception; the rethrow in Try runs only for handlers that return
					// normally.
					throw new ApplicationException("Tried to find a constructor for " + type.GetFriendlyName() + ", but failed", ex);
				}
		);
	}

	private T Try<T>(Func<T> toTry, Action<Exception> orElse)
	{
		try
		{
			return toTry();
		}
		catch (Exception exception)
		{
			orElse(exception);
			// A bare throw keeps the original stack trace when orElse returns without throwing.
			throw;
		}
	}

	private void LogTry((ConstructorInfo constructor, ParameterInfo[] parameterInfos) arg)
	{
		// Parameter types are read again from the constructor, not from the paired array, so both
		// give the same list.
		_log.This(() => $"Trying {arg.constructor.DeclaringType?.GetFriendlyName()}.ctor({arg.constructor.GetParameters().Select(pi => pi.ParameterType.GetFriendlyName()).Join(", ")})").Trace();
	}
}
