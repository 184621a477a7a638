/*
 * Contract judging whether a whole set of parameters is acceptable.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Lantenix.Common.Ioc.AspNetCore
{
    public interface IParameterFilter
    {
        bool AreAcceptable(IEnumerable<ParameterInfo> parameterInfos);
    }
}
