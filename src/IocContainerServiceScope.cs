/*
 * Wraps a single service provider as a scope whose Dispose does nothing, so ending the scope
 * releases nothing it resolved.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Lantenix.Common.Ioc.AspNetCore;

public class IocContainerServiceScope : IServiceScope
{
	public IocContainerServiceScope(IServiceProvider serviceProvider)
	{
		ServiceProvider = serviceProvider;
	}

	public void Dispose()
	{
	}

	public IServiceProvider ServiceProvider { get; }
}
