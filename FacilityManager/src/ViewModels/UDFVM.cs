/*
 * Pairs field labels with their values for display, each pair showing its separator by default.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace FacilityManager.ViewModels
{
  public class UDFVM
  {
    public string Label { get; set; }
    public string Value { get; set; }
    public bool ShowSeparator { get; set; }

    public UDFVM(string label, string val)
    {
      Label = label;
      Value = val;
      ShowSeparator = true;
    }

    public static List<UDFVM> GetVMs(List<string> labels, List<string> values)
    {
      List<UDFVM> myVMs = new List<UDFVM>();

      // Pairs by index and stops at the shorter list, so labels [A, B, C] with values [x, " "]
      // yield only (A, x), since the blank value is skipped.
      for (int i = 0; i < labels.Count && i < values.Count; i++)
      {
        //Don't add empty fields
        if (string.IsNullOrWhiteSpace(values[i])) { continue; }

        myVMs.Add(new UDFVM(labels[i], values[i]));
      }

      return myVMs;
    }
  }
}
