/*
 * Getter-only view of configuration: a subscription, front components and settings as string maps,
 * and a feature list.
 */
using Evritra.VantageService.Utilities;
using System.Collections.Generic;

namespace Evritra.VantageService.ConfigService
{
    public interface IVantageConfigService
    {
        VantageSubscription Subscription { get; }

        Dictionary<string, string> FrontComponents { get; }

        Dictionary<string, string> Settings { get; }

        List<string> Features { get; }
    }
}
