/*
 * Translates a web application's service descriptors into registrations on a custom container, and
 * adds the container's own service-provider plumbing. RegisterServices groups descriptors by
 * service type and builds the set of resolvable types that a constructor selector consults. It
 * turns each group into single and collection registrations, drops unsupported ones, logs each,
 * and chains them in order onto the register factory. RegisterContainer and
 * RegisterServiceProvider add the container itself, plus IServiceProvider, IServiceScopeFactory
 * and IServiceScope adapters, so framework code can resolve services and create scopes through the
 * container.
 */
using System.Reflection;
using IllMakeCreatingAContainerRegisterEasier;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Ioc.Strategies;
using Lantenix.Common.Logging;
using Conditions;

namespace Lantenix.Common.Ioc.AspNetCore;

public static class RegisterFactoryExtentions {
    public static IAndThen<IRegister> RegisterServices(this IActions<IRegister> registerFactory, IServiceCollection serviceCollection, IHttpContextAccessor httpContextAccessor, ILog log)
    {
        // GroupBy keeps service types in order of first appearance. ToArray fixes each group so
        // its descriptor count can be checked and the groups can be enumerated twice below.
        var groupByServices = serviceCollection
            .GroupBy(descriptor => descriptor.ServiceType)
            .Select (serviceDescriptorGroup => (ServiceType: serviceDescriptorGroup.Key, ServiceDescriptors: serviceDescriptorGroup.ToArray()))
            .ToArray();

        // These are the types the constructor selector treats as resolvable: every registered
        // service type, IEnumerable<T> for each of them, as every group yields a collection
        // registration, and IServiceProvider. Union drops duplicates, so an IServiceProvider
        // already in the collection appears once.
        var resolvableTypes = groupByServices.Select(group => group.ServiceType).
            Union(groupByServices.Select(group => typeof(IEnumerable<>).MakeGenericType(group.ServiceType))).
            Union(new [] { typeof(IServiceProvider) }).
            ToArray();
        var constructorSelector = new SelectConstructorBootstrap(resolvableTypes, log);

        // IsSupported filters out open generic definitions, and With applies the trace logger from
        // Log to each remaining registration.
        var serviceRegistrations = groupByServices
            .SelectMany(serviceDescriptorGroup => ConvertToServiceRegistrations(serviceDescriptorGroup.ServiceType, serviceDescriptorGroup.ServiceDescriptors, httpContextAccessor, constructorSelector, log))
            .Where (x => x.IsSupported)
            .Select(x => x.With(Log(log)))
            .ToArray();

        // Each registration is chained by taking AndThen after adding it, so the seed and every
        // step are IActions; an empty collection leaves the seed unchanged. RevertLastAndThen then
        // turns the final IActions back into an IAndThen.
        return serviceRegistrations
            .Aggregate(registerFactory, 
                (factory, registration) => factory.AddMyOwnRegistrations(registration.Register).AndThen
            )
            .RevertLastAndThen();
    }

    private static Action<IServiceRegistration> Log(ILog log)
    {
        // The message is passed as a lambda rather than a built string, and a null ToString
        // becomes an empty string.
        return obj => log.This(() => obj.ToString() ?? string.Empty).Trace();
    }

    public static IAndThen<IRegister> RegisterContainer(this IActions<IRegister> registerFactory)
    {
        // The strategy returns the container it is called with, so resolving IIocContainer yields
        // the container itself.
        return registerFactory.AddMyOwnRegistrations(register => register.Register<IIocContainer>().WithStrategy(container => container));
    }

    public static IAndThen<IRegister> RegisterServiceProvider(this IActions<IRegister> registerFactory)
    {
        // IServiceProvider is served by an adapter over the resolving container, and the scope
        // factory and scope are redirected to container-based implementations. The last
        // registration's result is returned so callers can keep chaining.
        return registerFactory
            .AddMyOwnRegistrations(
                register => register.Register<IServiceProvider>().WithStrategy(container => new IocContainerAsServiceProviderAdapter(new GetFromIocWithType(container)))
            )
            .AndThen
            .AddMyOwnRegistrations(
                register => register.Register<IServiceScopeFactory>().RedirectTo<IocContainerServiceScopeFactory>()
            )
            .AndThen
            .AddMyOwnRegistrations(
                register => register.Register<IServiceScope>().RedirectTo<IocContainerServiceScope>()
            );
    }
    
    private static IEnumerable<IServiceRegistration> ConvertToServiceRegistrations(Type serviceType, IReadOnlyCollection<ServiceDescriptor> serviceDescriptors, IHttpContextAccessor httpContextAccessor, IConstructorSelector constructorSelector, ILog log)
    {
        // A service with exactly one descriptor gets a single registration plus a collection; with
        // several descriptors only the collection registration is yielded.
        if (serviceDescriptors.Count == 1)
        {
            yield return RegisterSingleDescription(serviceDescriptors.First(), httpContextAccessor,  constructorSelector, log);
        }
        yield return new CollectionRegistration(serviceType, serviceDescriptors, httpContextAccessor, constructorSelector, log);
    }

    private static IServiceRegistration RegisterSingleDescription(ServiceDescriptor serviceDescriptor,
        IHttpContextAccessor httpContextAccessor, IConstructorSelector constructorSelector, ILog log)
    {
        // Precedence is implementation type, then ready instance, then factory; a descriptor with
        // none of the three throws.
        if (serviceDescriptor.ImplementationType != null)
        {
            return CreateTypeRegistration(serviceDescriptor.ImplementationType, serviceDescriptor, httpContextAccessor, constructorSelector, log);
        }

        if (serviceDescriptor.ImplementationInstance != null)
        {
            return new InstanceRegistration(serviceDescriptor, httpContextAccessor);
        }

        if (serviceDescriptor.ImplementationFactory != null)
        {
            return new StrategyRegistration(serviceDescriptor, httpContextAccessor, log); 
        }

        throw new InvalidOperationException("Don't know how to register this instance");
    }


    private static IServiceRegistration CreateTypeRegistration(Type type, ServiceDescriptor descriptor,
        IHttpContextAccessor httpContextAccessor, IConstructorSelector constructorSelector, ILog log)
    {
        // GetConstructors lists public constructors. With zero or one, a plain type registration
        // is used; with two or more, the constructor selector must choose.
        return type.GetConstructors().Length <= 1 ? new TypeRegistration(descriptor, httpContextAccessor) : new ConstructorSelectorRegistration(descriptor, httpContextAccessor, constructorSelector, log);
    }

    private static IAndThen<TRegister> RevertLastAndThen<TRegister>(this IActions<TRegister> registerFactory) where TRegister : IScopedRegister
    {
        // Closes the fold in RegisterServices, which ends on an IActions rather than an IAndThen.
        return registerFactory.LoadTheseDefaults();
    }
}
