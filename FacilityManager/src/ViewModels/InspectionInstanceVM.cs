/*
 * Pairs an inspection with its id, its property name and a selection flag in one settable object.
 */
using FacilityManager.Models;

namespace FacilityManager.ViewModels
{
  public class InspectionInstanceVM
  {
    public long Id { get; set; }
    public bool IsSelected { get; set; }
    public string PropertyName { get; set; }
    public Inspection Inspection { get; set; }
  }
}
