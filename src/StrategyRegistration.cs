/*
 * Registers a service description that carries a factory function. Register bundles the
 * descriptor, lifetime, target register and HTTP context accessor, and
 * BasicServiceRegistration.WithinScope reduces them to a scoped register. It then adds the log and
 * hands the triple to ServiceDescriptorRegistrations.RegisterStrategy, whose strategy calls the
 * factory and logs its result.
 */
using Conditions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public class StrategyRegistration : IServiceRegistration
{
  private readonly IHttpContextAccessor _httpContextAccessor;
  private readonly ServiceDescriptor    _serviceDescriptor;
  private readonly ILog _log;

  public StrategyRegistration(ServiceDescriptor serviceDescriptor, IHttpContextAccessor httpContextAccessor, ILog log)
  {
    serviceDescriptor.ImplementationFactory.Requires().IsNotNull();
    serviceDescriptor.ServiceType.Requires().IsNotNull();
    _serviceDescriptor   = serviceDescriptor;
    _httpContextAccessor = httpContextAccessor;
    _log = log.For(this);
  }

  public override string ToString()
  {
    // Prints the delegate's type name, so this line tells factories apart only by signature, not
    // by what they build.
    return 
      $"{_serviceDescriptor.Lifetime,10} - {"Strategy",-20}: {_serviceDescriptor.ServiceType.GetFriendlyName(),-50}\t-> {_serviceDescriptor.ImplementationFactory.GetType().GetFriendlyName()}";
  }

  public bool IsSupported => true;

  public void Register(IRegister register)
  {
    _serviceDescriptor.Pipe(x => x.Combine(x.Lifetime))
                      .Pipe(x => x.Combine(register))
                      .Pipe(x => x.Combine(_httpContextAccessor))
                      .Pipe(BasicServiceRegistration.WithinScope)
                      .Pipe(x => x.Combine(_log))
                      .Pipe(ServiceDescriptorRegistrations.RegisterStrategy);
  }
}
