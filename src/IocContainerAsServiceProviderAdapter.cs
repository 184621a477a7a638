/*
 * Presents the container as an IServiceProvider, forwarding each requested type to the container's
 * Get and returning its result unchanged.
 */
namespace Lantenix.Common.Ioc.AspNetCore;

public class IocContainerAsServiceProviderAdapter : IServiceProvider
{
	private readonly GetFromIocWithType _container;

	public IocContainerAsServiceProviderAdapter(GetFromIocWithType container)
	{
		_container = container;
	}

	public object? GetService(Type serviceType)
	{
		return _container.Get(serviceType);
	}
}
