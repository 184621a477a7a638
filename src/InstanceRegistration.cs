/*
 * Registers a service description that carries a ready-made object, so the strategy always hands
 * back that same object. Register bundles the descriptor, lifetime, target register and HTTP
 * context accessor. BasicServiceRegistration.WithinScope turns them into a scoped register, and
 * the result is passed to ServiceDescriptorRegistrations.RegisterInstance.
 */
using Conditions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public class InstanceRegistration : IServiceRegistration
{
  private readonly IHttpContextAccessor _httpContextAccessor;
  private readonly ServiceDescriptor    _serviceDescriptor;

  public InstanceRegistration(ServiceDescriptor serviceDescriptor, IHttpContextAccessor httpContextAccessor)
  {
    // A descriptor without an instance is refused here, since the registered strategy returns the
    // stored instance as it is.
    serviceDescriptor.ImplementationInstance.Requires().IsNotNull();
    serviceDescriptor.ServiceType.Requires().IsNotNull();
    _serviceDescriptor   = serviceDescriptor;
    _httpContextAccessor = httpContextAccessor;
  }

  public override string ToString()
  {
    return $"{_serviceDescriptor.Lifetime,10} - {"Instance",-20}: {_serviceDescriptor.ServiceType.GetFriendlyName(),-50}\t-> {_serviceDescriptor.ImplementationInstance?.GetType().GetFriendlyName()}";
  }

  public bool IsSupported => true;

  public void Register(IRegister register)
  {
    _serviceDescriptor.Pipe(serviceDescriptor => (serviceDescriptor, serviceDescriptor.Lifetime, register, _httpContextAccessor))
                      .Pipe(BasicServiceRegistration.WithinScope)
                      .Pipe(ServiceDescriptorRegistrations.RegisterInstance);
  }
}
