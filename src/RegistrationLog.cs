/*
 * Traces a created object's type and text, then returns the object unchanged so the call can wrap
 * the expression that makes it.
 */
using Lantenix.Common.ExtensionMethods;
using Lantenix.Common.Logging;

namespace Lantenix.Common.Ioc.AspNetCore;

public static class RegistrationLog
{
  public static TReturn LogCall<TReturn>(string whatToLog, TReturn output,ILog log)
  {
    log.This(() => $"IOC: {whatToLog}: {output?.GetType().GetFriendlyName()} {output}").Trace();
    return output;
  }
}
