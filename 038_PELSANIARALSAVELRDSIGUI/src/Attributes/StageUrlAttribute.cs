/*
 * Marks an enum field with one or more stage URLs, each paired with the URI components that must
 * match; a field may carry several of these attributes.
 */
using System;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.Attributes
{
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  internal sealed class StageUrlAttribute : Attribute
  {
    public Uri Value { get; private set; }

    public UriComponents Compare { get; private set; }

    /// <summary>
    /// Leaves Value null, which the stage comparison skips.
    /// </summary>
    public StageUrlAttribute()
    {
      this.Value = null;
      this.Compare = UriComponents.AbsoluteUri;
    }

    public StageUrlAttribute(String url, UriComponents compare = UriComponents.Scheme | UriComponents.Host | UriComponents.Port | UriComponents.Path)
    {
      this.Value = new Uri(url);
      this.Compare = compare;
    }
  }
}
