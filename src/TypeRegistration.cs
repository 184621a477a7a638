/*
 * Wraps one service description and registers its implementing type into the container. The
 * service type and the implementing type must both be set. Registration pipes the description, its
 * lifetime, the target register and the HTTP context accessor through a scope step, then through
 * type registration.
 */
using Conditions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Lantenix.Common.ExtensionMethods;

namespace Lantenix.Common.Ioc.AspNetCore
{
    public class TypeRegistration : IServiceRegistration
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ServiceDescriptor _serviceDescriptor;

        public TypeRegistration(ServiceDescriptor serviceDescriptor, IHttpContextAccessor httpContextAccessor)
        {
            // Both checks run before anything is stored, so a description without an implementing
            // type, such as an instance or factory one, is rejected at construction.
            serviceDescriptor.ImplementationType.Requires().IsNotNull();
            serviceDescriptor.ServiceType.Requires().IsNotNull();

            _serviceDescriptor = serviceDescriptor;
            _httpContextAccessor = httpContextAccessor;
        }

        public bool IsSupported => true;

        /// <summary>
        /// Right-aligns the lifetime to width 10 and left-aligns the names to widths 20 and 50, so
        /// the diagnostic lines of many registrations line up as columns.
        /// </summary>
        public override string ToString()
            => $"{_serviceDescriptor.Lifetime,10} - {"Type",-20}: {_serviceDescriptor.ServiceType.GetFriendlyName(),-50}\t-> {_serviceDescriptor.ImplementationType?.GetFriendlyName()}";

        public void Register(IRegister register)
            => _serviceDescriptor
            .Pipe(serviceDescriptor => (serviceDescriptor, serviceDescriptor.Lifetime, register, _httpContextAccessor))
            .Pipe(BasicServiceRegistration.WithinScope<ServiceDescriptor>)
            .Pipe(ServiceDescriptorRegistrations.RegisterType);
    }
}
