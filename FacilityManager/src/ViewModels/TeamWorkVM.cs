/*
 * Groups workload items under an employee name as one observable collection.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace FacilityManager.ViewModels
{
  public class TeamWorkVM : ObservableCollection<WorkloadItemVM>
  {
    public string EmployeeName { get; set; }
  }
}
