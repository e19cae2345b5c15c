/*
 * Makes this assembly's components require the daemon, internal-visibility and external-sources
 * zones.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Feature.Services.Daemon;
using JetBrains.ReSharper.Feature.Services.ExternalSources;

namespace OperatorsResolveCacheGenerator
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<DaemonZone>, IRequire<IInternalVisibilityZone>, IRequire<ExternalSourcesZone>
  {
  }
}
