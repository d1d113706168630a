using System;
using System.Globalization;

namespace b
{
  /// <summary>
  /// The culture that dates are shown in: the user's language in the edition's region.
  /// </summary>
  public static class CultureResolver
  {
    public static IFormatProvider GetCultureInfo(string culture, string language)
    {
      try
      {
        return CultureInfo.GetCultureInfo(language + culture.Substring(culture.IndexOf('-')));
      }
      catch (CultureNotFoundException)
      {
        return CultureInfo.GetCultureInfo(culture);
      }
    }
  }
}
