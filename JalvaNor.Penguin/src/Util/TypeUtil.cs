using System;
using UnityEngine;

namespace JalvaNor.Penguin.Util {

  public abstract class TypeUtil {

    /// <summary>
    /// Returns the type of the current instance, avoiding the namespace
    /// </summary>
    /// <returns>The type.</returns>
    public static string GetShortType(object o) {
      return o == null ? null : GetShortType(o.GetType());
    }

    /// <summary>
    /// Returns the type of the current instance, avoiding the namespace
    /// </summary>
    /// <returns>The type.</returns>
    /// <param name="t">T.</param>
    public static string GetShortType(Type t) {
      if(t == null) return null;
      string tt = t.ToString();
      // Keeps only what follows the last dot, e.g. "A.B.Foo" gives "Foo"; a name with no dot is
      // returned whole since LastIndexOf gives -1.
      return tt.Substring(tt.LastIndexOf('.') + 1);
    }
  }
}
