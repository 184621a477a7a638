/*
 * Returns the public constructor with the most parameters; First throws when the type has no
 * public constructor.
 */
using System.Reflection;

namespace Lantenix.Common.Ioc.AspNetCore;

public class SelectConstructorWithTheMostParameters : IConstructorSelector
{
	public ConstructorInfo Select(Type type)
	{
		return type.GetConstructors().OrderByDescending(info => info.GetParameters().Length).First();
	}
}
