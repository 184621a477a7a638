/*
 * Helpers that turn one service description into entries of a scoped register, one helper per
 * kind: type mapping, fixed instance or factory. Each takes the descriptor with its register and
 * returns it again, so the helpers can sit at the end of a Pipe chain.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public static class ServiceDescriptorRegistrations
{
  public static (ServiceDescriptor, IScopedRegister) RegisterType(
    (ServiceDescriptor serviceDescriptor, IScopedRegister scopedRegister) arg)
  {
    ServiceDescriptor serviceDescriptor = arg.serviceDescriptor;
    IPartialToken     register          = arg.scopedRegister.Register().Redirect(serviceDescriptor.ServiceType);
    // When the service type and the implementation type are the same, the type is registered as
    // itself; otherwise the service type is redirected to the implementation.
    if (serviceDescriptor.ServiceType == serviceDescriptor.ImplementationType)
      register.AsRoot();
    else
      register.To(serviceDescriptor.ImplementationType);
    
    return arg;
  }

  public static (ServiceDescriptor, IScopedRegister)
    RegisterInstance((ServiceDescriptor serviceDescriptor, IScopedRegister scopedRegister) arg)
  {
    ServiceDescriptor serviceDescriptor = arg.serviceDescriptor;
    
    // ILog is resolved from the container on every call of the strategy, not captured at
    // registration.
    arg.scopedRegister.Register().Redirect(serviceDescriptor.ServiceType)
       .WithStrategy(container
                       => RegistrationLog.LogCall<object>("Object created with already created Instance",
                                                           serviceDescriptor.ImplementationInstance,
                                                           container.Get<ILog>()));
    return arg;
  }

  public static Tuple<ServiceDescriptor, IScopedRegister, ILog>
    RegisterStrategy((ServiceDescriptor serviceDescriptor, IScopedRegister scopedRegister, ILog log) arg)
  {
    arg.scopedRegister.Register()
       .Redirect(arg.serviceDescriptor.ServiceType)
       .WithStrategy(InstanceCreator(arg.serviceDescriptor, arg.log));

    return arg.ToTuple();
  }

  /// <summary>
  /// The container is wrapped as an IServiceProvider so the framework's factory can resolve its own
  /// dependencies; the factory is not checked here, because StrategyRegistration's constructor
  /// requires it.
  /// </summary>
  public static Func<IIocContainer, object> InstanceCreator(
    this ServiceDescriptor serviceDescriptor,
    ILog log)
    => container
         => RegistrationLog.LogCall
              <object>("Objected created with strategy",
                                   serviceDescriptor.ImplementationFactory!.Invoke(
                                                                                    new IocContainerAsServiceProviderAdapter(
                                                                                      new GetFromIocWithType(container)))
                     ,log);
}
