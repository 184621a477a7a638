/*
 * Returns the same scope instance from every CreateScope call, so all callers share one provider
 * instead of getting separate child scopes.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Lantenix.Common.Ioc.AspNetCore;

public class IocContainerServiceScopeFactory : IServiceScopeFactory
{
	private readonly IServiceScope _serviceScope;

	public IocContainerServiceScopeFactory(IServiceScope serviceScope)
	{
		_serviceScope = serviceScope;
	}

	public IServiceScope CreateScope()
	{
		return _serviceScope;
	}
}
