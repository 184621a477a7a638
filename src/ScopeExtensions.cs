/*
 * Scopes registrations to the current HTTP request by using its HttpContext as the scope key.
 */
using Microsoft.AspNetCore.Http;

namespace Lantenix.Common.Ioc.AspNetCore;

public static class ScopeExtensions
{
	private static object _contextDuringVerify = new();

	public static void VerifyIsDone()
	{
		_contextDuringVerify = new object();
	}

	public static IScopedRegister WithinRequestScope(this IRegister register, IHttpContextAccessor httpContextAccessor)
	{
		// With no active request, a shared placeholder becomes the key, so everything resolved
		// then shares one scope until VerifyIsDone replaces the placeholder.
		return register.WithinObjectScope(() => httpContextAccessor.HttpContext ?? _contextDuringVerify);
	}
}
