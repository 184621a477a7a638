/*
 * An entry that reports whether it is supported and registers itself into a register.
 */
namespace Lantenix.Common.Ioc.AspNetCore
{
    public interface IServiceRegistration
    {
        bool IsSupported { get; }
        void Register(IRegister register);
    }
}
