/*
 * Maps WebPageStage values to the URLs in their StageUrl attributes, and maps a URI back to the
 * first stage whose attributes match it.
 */
using PELSANIA.RALSAVEL.RD.Base;
using PELSANIA.RALSAVEL.RD.SIG.UI.Attributes;
using System;
using System.Linq;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.TrustedProfile.Enumerators
{
  internal static class WebPageStageExtension
  {
    [System.Diagnostics.DebuggerStepThrough]
    public static Uri Url(this WebPageStage value)
    {
      // Returns a single attribute's Value, which is null if that attribute was built without a
      // URL.
      return value.GetAttribute<StageUrlAttribute>(false).Value;
    }

    [System.Diagnostics.DebuggerStepThrough]
    public static Uri[] Urls(this WebPageStage value)
    {
      return value.GetAttributes<StageUrlAttribute>(false).Select(a => a.Value).ToArray();
    }

    [System.Diagnostics.DebuggerStepThrough]
    public static Boolean Compare(this WebPageStage value, Uri url)
    {
      foreach (StageUrlAttribute sua in value.GetAttributes<StageUrlAttribute>(false))
      {
        // Skips attributes without a URL; the comparison ignores case.
        if (sua.Value != null)
          if (Uri.Compare(sua.Value, url, sua.Compare, UriFormat.SafeUnescaped, StringComparison.InvariantCultureIgnoreCase) == 0)
            return true;
      }

      return false;
    }

    [System.Diagnostics.DebuggerStepThrough]
    public static WebPageStage GetWebPageStage(this Uri value)
    {
      // Stages are tried in Enum.GetValues order and the first match wins; if none match, Unknown
      // is returned.
      foreach (WebPageStage stage in Enum.GetValues(typeof(WebPageStage)))
      {
        if (stage.Compare(value))
          return stage;

      }

      return WebPageStage.Unknown;
    }

  }
}
