/*
 * Flattens work orders, PMs and commercial inspections into one list-item shape and filters those
 * items by free-text search terms. Each Get method copies the source fields it has and builds a
 * PropertyDetails line from whichever location codes are present. It then computes HasStarted,
 * IsAssignedToMe and AssignedTo against FMSession.Employee.ID, so an employee must be in session
 * while converting. Work orders judge start and assignment from the employee's open labor lines.
 * PMs and inspections use detail results and an assigned-employee id instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FacilityManager.Utils;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;

namespace FacilityManager.ViewModels
{
	/// <summary>
	/// Workload item VM.
	/// </summary>
	public class WorkloadItemVM
	{
		/// <summary>
		/// Records which source kind the item was built from; each Get method sets its own value.
		/// </summary>
		public PointerTypeEnum PointerType { get; set; }
		public long Id { get; set; }
		public string Category { get; set; }
		public string Subcategory { get; set; }
		public long PropertyId { get; set; }
		public string PropertyName { get; set; }
		public string PropertyCode { get; set; }
		public string PropertyDetails { get; set; }
		public string PropertySecondaryDetails { get; set; }
		public string Status { get; set; }
		public string Priority { get; set; }
		public string RequestedBy { get; set; }
		public DateTime? ScheduledDate { get; set; }
		/// <summary>
		/// For work orders this comes from CallDate.
		/// </summary>
		public DateTime? CreatedDate { get; set; }
		/// <summary>
		/// Work orders fill this from DueDate, while PMs and inspections fill it from
		/// RecurrenceDate.
		/// </summary>
		public DateTime? DueDate { get; set; }
		/// <summary>
		/// HasStarted and IsAssignedToMe are fixed when the item is built, using the employee in
		/// session at that moment.
		/// </summary>
		public bool HasStarted { get; set; }
		public List<Labor> Labors { get; set; }

		public string CommInspectionTemplateName { get; set; }

		public string PMEquipmentName { get; set; }
		public string PMEquipmentDescription { get; set; }
		public string PMRecurrenceNames { get; set; }

		public string BriefDescription { get; set; }

		public bool IsAssignedToMe { get; set; }
		public string Origin { get; set; }
		public string AssignedTo { get; set; }

		/// <summary>
		/// Compared with string.Equals, which is an exact, case-sensitive ordinal match.
		/// </summary>
		private const string STATUS_IN_PROGRESS = "In Progress";

		public static bool Filter(List<string> searchTerms, WorkloadItemVM vm)
		{
			// A null or empty term list lets every item through.
			if (searchTerms == null || searchTerms.Count < 1)
			{
				return true;
			}

			// Each term must match at least one field, as a case-insensitive substring: terms are
			// ANDed and fields are ORed. For example, terms ["hvac", "12"] match an item with Id
			// 1234 and Category "HVAC repair", but adding "roof" with no field containing it fails
			// the item. After the first miss, && skips the checks for the remaining terms.
			bool ret = true;
			foreach (string term in searchTerms)
			{
				// The Id is matched as text, so "23" matches 1234. Labor matching checks every
				// labor line's EmployeeName, including deleted or completed lines.
				ret = ret &&
					(vm.Id.ToString().IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1 ||
					(!string.IsNullOrEmpty(vm.Category) && vm.Category.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1) ||
					(!string.IsNullOrEmpty(vm.Status) && vm.Status.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1) ||
					(!string.IsNullOrEmpty(vm.Priority) && vm.Priority.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1) ||
					(!string.IsNullOrEmpty(vm.PropertyName) && vm.PropertyName.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1) ||
					(!string.IsNullOrEmpty(vm.PropertyDetails) && vm.PropertyDetails.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1) ||
					(!string.IsNullOrEmpty(vm.PropertySecondaryDetails) && vm.PropertySecondaryDetails.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1) ||
					(!string.IsNullOrEmpty(vm.PMEquipmentName) && vm.PMEquipmentName.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1) ||
					(!string.IsNullOrEmpty(vm.PMEquipmentDescription) && vm.PMEquipmentDescription.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1) ||
					(!string.IsNullOrEmpty(vm.PMRecurrenceNames) && vm.PMRecurrenceNames.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1) ||
					(!string.IsNullOrEmpty(vm.CommInspectionTemplateName) && vm.CommInspectionTemplateName.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1) ||
					(!string.IsNullOrEmpty(vm.BriefDescription) && vm.BriefDescription.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1) ||
					(vm.Labors != null ? vm.Labors.Where(l => l.EmployeeName.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1).Count() > 0 : false));
			}

			return ret;
		}

		/// <summary>
		/// Gets the workload item VM from WOs.
		/// </summary>
		/// <returns>The workload item VM from WOs.</returns>
		public static List<WorkloadItemVM> GetWorkloadItemVMFromWOs(List<WorkOrder> wos)
		{
			// Null or empty input yields an empty list, never null.
			List<WorkloadItemVM> items = new List<WorkloadItemVM>();

			if (wos == null || wos.Count < 1)
			{
				return items;
			}

			foreach(WorkOrder wo in wos)
			{
				var item = new WorkloadItemVM()
				{
					PointerType = PointerTypeEnum.WorkOrder,
					Id = wo.ID,
					Category = wo.Category,
					Subcategory = wo.Subcategory,
					PropertyId = wo.PropertyId,
					PropertyName = wo.PropertyName,
					PropertyCode = wo.PropertyCode,
					Status = wo.Status,
					Priority = wo.Priority,
					ScheduledDate = wo.ScheduledDate,
					BriefDescription = wo.BriefDescription,
					CreatedDate = wo.CallDate,
					RequestedBy = wo.RequestedBy,
					DueDate = wo.DueDate,
					Labors = wo.Labors,
					Origin = wo.WOOriginDesc,
				};
			
				// Null text fields become "" so that filtering and the Status.Equals call below
				// see non-null strings.
				if (item.Category == null)
				{
					item.Category = "";
				}
				if (item.PropertyName == null)
				{
					item.PropertyName = "";
				}
				if (item.Status == null)
				{
					item.Status = "";
				}
				if (item.Priority == null)
				{
					item.Priority = "";
				}
				if (item.RequestedBy == null)
				{
					item.RequestedBy = "";
				}

				// Each present code appends "<label> <code> - ", and the last three characters are
				// then cut to drop the trailing " - ". For example, building "B1" and floor "2"
				// give "<building> B1 - <floor> 2". With no codes at all, PropertyDetails stays
				// null.
				string propertyDetails = "";
				if (!string.IsNullOrEmpty(wo.BuildingCode))
				{
					propertyDetails = propertyDetails + Locale.building + " " + wo.BuildingCode + " - ";
				}

				if (!string.IsNullOrEmpty(wo.FloorCode))
				{
					propertyDetails = propertyDetails + Locale.floor + " " + wo.FloorCode + " - ";
				}

				if (!string.IsNullOrEmpty(wo.UnitCode))
				{
					propertyDetails = propertyDetails + Locale.unit + " " + wo.UnitCode + " - ";
				}

				if (!string.IsNullOrEmpty(wo.TenantName))
				{
					propertyDetails = propertyDetails + Locale.tenant + " " + wo.TenantName + " - ";
				}

				if (!string.IsNullOrEmpty(propertyDetails.ToString()))
				{
					propertyDetails = propertyDetails.Substring(0, propertyDetails.Length - 3);
					item.PropertyDetails = propertyDetails;
				}

				if (!string.IsNullOrWhiteSpace(wo.LocationDescription))
				{
					item.PropertySecondaryDetails = Locale.location + " " + wo.LocationDescription;
				}

				// Selects this employee's non-deleted, not-completed labor lines, or null when the
				// order has no Labors list. The query is lazy and runs again for each Any below.
				var myLabors = wo.Labors?.Where(l => !l.IsDeleted && l.EmployeeId == FMSession.Employee.ID && !l.IsCompleted);
				// The item counts as started when the status is "In Progress", or when one of my
				// open lines has a quantity above zero or a start time with no finish time.
				item.HasStarted = item.Status.Equals(STATUS_IN_PROGRESS) || (myLabors != null && myLabors.Any(l => l.Quantity > 0 || (l.ActualStartDateTime.HasValue && !l.ActualFinishDateTime.HasValue)));

				// Holding at least one open labor line makes the order count as assigned to me.
				item.IsAssignedToMe = myLabors != null && myLabors.Any();

				if (wo.Labors != null && wo.Labors.Count > 0)
				{
					// Lists the distinct names of everyone with a non-deleted, not-completed line,
					// for example "<assignedTo>:\nA, B (Employees)". This becomes "" when there
					// are none.
					IEnumerable<string> unfinishedWorkingLabors = wo.Labors.Where(l => !l.IsDeleted && !l.IsCompleted).Select(l => l.EmployeeName).Distinct();
					item.AssignedTo = unfinishedWorkingLabors.Count() > 0 ? Locale.assignedTo + ":\n" + String.Join(", ", unfinishedWorkingLabors) + " (Employees)" : "";
				}
				else
				{
					item.AssignedTo = "";
				}

				// The vendor goes on its own line, adding the header only when no employees were
				// listed, for example "<assignedTo>:\nV (Vendor)".
				if (!string.IsNullOrWhiteSpace(wo.VendorName))
				{
					item.AssignedTo += (!string.IsNullOrWhiteSpace(item.AssignedTo) ? "\n" : Locale.assignedTo + ":\n") + wo.VendorName + " (Vendor)";
				}

				items.Add(item);
			}

			return items;
		}

		/// <summary>
		/// Gets the workload item VM from PMs.
		/// </summary>
		/// <returns>The workload item VM from PMs.</returns>
		public static List<WorkloadItemVM> GetWorkloadItemVMsFromPMs(List<PM> pms)
		{
			// Null or empty input yields an empty list.
			List<WorkloadItemVM> items = new List<WorkloadItemVM>();

			if (pms == null || pms.Count < 1)
			{
				return items;
			}

			foreach (PM pm in pms)
			{
				var item = new WorkloadItemVM()
				{
					PointerType = PointerTypeEnum.PM,
					Id = pm.ID,
					Category = pm.Category,
					PropertyId = pm.PropertyId,
					PropertyName = pm.PropertyName,
					PropertyCode = pm.PropertyCode,
					Status = pm.Status,
					ScheduledDate = pm.ScheduledDate,
					CreatedDate = pm.CreatedDate,
					DueDate = pm.RecurrenceDate,
					PMEquipmentName = pm.EquipmentName,
					PMEquipmentDescription = pm.EquipmentDescription
				};

				// Built like the work-order details but from the equipment's building, floor and
				// unit codes, with no tenant.
				string propertyDetails = "";
				if (!string.IsNullOrEmpty(pm.EquipmentBuildingCode))
				{
					propertyDetails = propertyDetails + Locale.building + " " + pm.EquipmentBuildingCode + " - ";
				}

				if (!string.IsNullOrEmpty(pm.EquipmentFloorCode))
				{
					propertyDetails = propertyDetails + Locale.floor + " " + pm.EquipmentFloorCode + " - ";
				}

				if (!string.IsNullOrEmpty(pm.EquipmentUnitCode))
				{
					propertyDetails = propertyDetails + Locale.unit + " " + pm.EquipmentUnitCode + " - ";
				}

				if (!string.IsNullOrEmpty(propertyDetails.ToString()))
				{
					propertyDetails = propertyDetails.Substring(0, propertyDetails.Length - 3);
					item.PropertyDetails = propertyDetails;
				}

				// A PM counts as started once any detail has a Result whose integer value is above
				// zero.
				var startedPMs = pm.Details.Where(d => (int)d.Result > 0).FirstOrDefault();
				// Unlike work orders, lines here match on LaborAssignedToId and ignore completion,
				// so any non-deleted line assigned to me marks the PM started.
				var myLabors = pm.Labors.Where(l => !l.IsDeleted && l.LaborAssignedToId == FMSession.Employee.ID);

				item.HasStarted = item.Status.Equals(STATUS_IN_PROGRESS) || startedPMs != null || (myLabors != null && myLabors.Any());
				// Assignment comes from the PM's EmployeeAssignedId, not from its labor lines.
				item.IsAssignedToMe = pm.EmployeeAssignedId == FMSession.Employee.ID;
				// Names from details with a positive recurrence id are deduplicated and
				// comma-joined, giving "" when there are none.
				IEnumerable<string> recNames = pm.Details.Where(d => d.PMTemplateRecurrenceId > 0).Select(d => d.PMTemplateRecurrenceName).Distinct();
				item.PMRecurrenceNames = String.Join(", ", recNames);

				// Produces a single line "<assignedTo> Name", unlike the multi-line work-order
				// form.
				if (!string.IsNullOrEmpty(pm.EmployeeName))
				{
					item.AssignedTo = Locale.assignedTo + " " + pm.EmployeeName;
				}
				else
				{
					item.AssignedTo = "";
				}

				items.Add(item);
			}

			return items;
		}

		/// <summary>
		/// Gets the workload item VMS from commercial inspections.
		/// </summary>
		/// <returns>The workload item VMS from insps.</returns>
		public static List<WorkloadItemVM> GetWorkloadItemVMsFromInsps(List<Inspection> insps)
		{
			// Null or empty input yields an empty list.
			List<WorkloadItemVM> items = new List<WorkloadItemVM>();

			if (insps == null || insps.Count < 1)
			{
				return items;
			}

			foreach (Inspection insp in insps)
			{
				var item = new WorkloadItemVM()
				{
					PointerType = PointerTypeEnum.CommInspection,
					Id = insp.ID,
					Category = insp.Category,
					PropertyId = insp.PropertyId,
					PropertyName = insp.PropertyName,
					PropertyCode = insp.PropertyCode,
					ScheduledDate = insp.ScheduledDate,
					CreatedDate = insp.CreatedDate,
					DueDate = insp.RecurrenceDate,
					Status = insp.Status,
					CommInspectionTemplateName = insp.CommInspectionTemplateName
				};

				// Built from building, unit and tenant; inspections have no floor code.
				string propertyDetails = "";
				if (!string.IsNullOrEmpty(insp.BuildingCode))
				{
					propertyDetails = propertyDetails + Locale.building + " " + insp.BuildingCode + " - ";
				}

				if (!string.IsNullOrEmpty(insp.UnitCode))
				{
					propertyDetails = propertyDetails + Locale.unit + " " + insp.UnitCode + " - ";
				}

				if (!string.IsNullOrEmpty(insp.TenantName))
				{
					propertyDetails = propertyDetails + Locale.tenant + " " + insp.TenantName + " - ";
				}

				if (!string.IsNullOrEmpty(propertyDetails.ToString()))
				{
					propertyDetails = propertyDetails.Substring(0, propertyDetails.Length - 3);
					item.PropertyDetails = propertyDetails;
				}

				// Uses the same started and assigned-to-me rules as PMs: any positive detail
				// Result, or any non-deleted labor line assigned to me.
				var startedInsps = insp.Details.Where(d => (int)d.Result > 0).FirstOrDefault();
				var myLabors = insp.Labors.Where(l => !l.IsDeleted && l.LaborAssignedToId == FMSession.Employee.ID);

				item.HasStarted = item.Status.Equals(STATUS_IN_PROGRESS) || startedInsps != null || (myLabors != null && myLabors.Any());
				item.IsAssignedToMe = insp.EmployeeAssignedId == FMSession.Employee.ID;
				if (!string.IsNullOrEmpty(insp.EmployeeName))
				{
					item.AssignedTo = Locale.assignedTo + " " + insp.EmployeeName;
				}
				else
				{
					item.AssignedTo = "";
				}

				items.Add(item);
			}

			return items;
		}

	}
}
