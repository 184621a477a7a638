/*
 * Picks the richest public constructor whose parameters are all reference types not derived from
 * Delegate. A parameterless constructor always qualifies, and First throws if none does.
 */
using System.Reflection;

namespace Lantenix.Common.Ioc.AspNetCore;

public class SelectConstructorWithTheMostParametersWithoutValueTypesOrDelegates : IConstructorSelector
{
	public ConstructorInfo Select(Type type)
	{
		return type.GetConstructors().Where(IsSupported).OrderByDescending(info => info.GetParameters().Length).First();
	}

	private static bool IsSupported(ConstructorInfo info)
	{
		return info.GetParameters().All(parameterInfo =>
		{
			if (!parameterInfo.ParameterType.IsValueType)
			{
				return !typeof(Delegate).IsAssignableFrom(parameterInfo.ParameterType);
			}

			return false;
		});
	}
}
