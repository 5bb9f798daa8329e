/*
 * Orders workload items by a chosen field and direction. Items with a negative Id come before
 * items with a positive Id in either direction. Within a group, Compare applies the chosen field,
 * then that field's tie-breakers such as due or created date, and finally Id. Every step follows
 * the ascending flag. Through OneSidedComparison, an item missing the field sorts first when
 * ascending and last when descending.
 */
using System.Collections.Generic;
using FacilityManager.Models;
using FacilityManager.ViewModels;

namespace FacilityManager.Utils
{
    public class WorkloadItemVMComparer : IComparer<WorkloadItemVM>
    {
        /// <summary>
        /// Fixed at construction, so a different sort needs a new comparer.
        /// </summary>
        private SortByEnum SortBy;

        private bool Asc;

        public WorkloadItemVMComparer(SortByEnum sortBy, bool ascending)
        {
            SortBy = sortBy;
            Asc = ascending;
        }

        public int Compare(WorkloadItemVM x, WorkloadItemVM y)
        {
            // Negative ID goes to start of list
            if (x.Id < 0 && y.Id > 0)
            {
                // This check ignores Asc, so local items with a negative Id stay on top in both
                // directions. An Id of 0 matches neither check and is sorted with the rest.
                return -1;
            }
            if (x.Id > 0 && y.Id < 0)
            {
                return 1;
            }

            // Stays 0 for an unhandled SortBy or when both sides lack the field, which drops
            // through to the Id tie-break at the end.
            int result = 0;

            if (SortBy == SortByEnum.Location)
            {
                // Location compares PropertyName, then PropertyDetails, then
                // PropertySecondaryDetails, moving on only on a tie. string.CompareTo uses the
                // current culture, not ordinal order.
                if (!string.IsNullOrWhiteSpace(x.PropertyName) && !string.IsNullOrWhiteSpace(y.PropertyName))
                {
                    result = Asc ? x.PropertyName.CompareTo(y.PropertyName) : y.PropertyName.CompareTo(x.PropertyName);
                }
                else if (!string.IsNullOrWhiteSpace(x.PropertyName))
                {
                    // Here x has a name and y does not, so ascending puts y first and descending
                    // puts x first.
                    result = OneSidedComparison(true);
                }
                else if (!string.IsNullOrWhiteSpace(y.PropertyName))
                {
                    result = OneSidedComparison(false);
                }

                if (result == 0)
                {
                    if (!string.IsNullOrWhiteSpace(x.PropertyDetails) && !string.IsNullOrWhiteSpace(y.PropertyDetails))
                    {
                        result = Asc ? x.PropertyDetails.CompareTo(y.PropertyDetails) : y.PropertyDetails.CompareTo(x.PropertyDetails);
                    }
                    else if (!string.IsNullOrWhiteSpace(x.PropertyDetails))
                    {
                        result = OneSidedComparison(true);
                    }
                    else if (!string.IsNullOrWhiteSpace(y.PropertyDetails))
                    {
                        result = OneSidedComparison(false);
                    }
                }

                if (result == 0)
                {
                    if (!string.IsNullOrWhiteSpace(x.PropertySecondaryDetails) && !string.IsNullOrWhiteSpace(y.PropertySecondaryDetails))
                    {
                        result = Asc ? x.PropertySecondaryDetails.CompareTo(y.PropertySecondaryDetails) : y.PropertySecondaryDetails.CompareTo(x.PropertySecondaryDetails);
                    }
                    else if (!string.IsNullOrWhiteSpace(x.PropertySecondaryDetails))
                    {
                        result = OneSidedComparison(true);
                    }
                    else if (!string.IsNullOrWhiteSpace(y.PropertySecondaryDetails))
                    {
                        result = OneSidedComparison(false);
                    }
                }
            }
            else if (SortBy == SortByEnum.CreatedDate)
            {
                result = CompareCreatedDate(x, y);
            }
            else if (SortBy == SortByEnum.ScheduledDate)
            {
                // Example, ascending: x has a scheduled date and y has none, so
                // OneSidedComparison(true) returns 1 and the unscheduled y comes first.
                if (x.ScheduledDate.HasValue && y.ScheduledDate.HasValue)
                {
                    result = Asc ? x.ScheduledDate.Value.CompareTo(y.ScheduledDate.Value) : y.ScheduledDate.Value.CompareTo(x.ScheduledDate.Value);
                }
                else if (x.ScheduledDate.HasValue)
                {
                    result = OneSidedComparison(true);
                }
                else if (y.ScheduledDate.HasValue)
                {
                    result = OneSidedComparison(false);
                }

                // Equal or both-missing scheduled dates fall back to the created date.
                if (result == 0)
                {
                    result = CompareCreatedDate(x, y);
                }
            }
            else if (SortBy == SortByEnum.DueDate)
            {
                result = CompareDueDate(x, y);

                // Due date ties, including both missing, fall back to the created date.
                if (result == 0)
                {
                    result = CompareCreatedDate(x, y);
                }
            }
            else if (SortBy == SortByEnum.Category)
            {
                if (!string.IsNullOrWhiteSpace(x.Category) && !string.IsNullOrWhiteSpace(y.Category))
                {
                    result = Asc ? x.Category.CompareTo(y.Category) : y.Category.CompareTo(x.Category);
                }
                else if (!string.IsNullOrWhiteSpace(x.Category))
                {
                    result = OneSidedComparison(true);
                }
                else if (!string.IsNullOrWhiteSpace(y.Category))
                {
                    result = OneSidedComparison(false);
                }
            }
            else if (SortBy == SortByEnum.Status)
            {
                if (!string.IsNullOrWhiteSpace(x.Status) && !string.IsNullOrWhiteSpace(y.Status))
                {
                    result = Asc ? x.Status.CompareTo(y.Status) : y.Status.CompareTo(x.Status);
                }
                else if (!string.IsNullOrWhiteSpace(x.Status))
                {
                    result = OneSidedComparison(true);
                }
                else if (!string.IsNullOrWhiteSpace(y.Status))
                {
                    result = OneSidedComparison(false);
                }
            }
            else if (SortBy == SortByEnum.Priority)
            {
                // Priority is compared as text, so items order by the stored string, not by any
                // rank. Ties then go to due date, then created date.
                if (!string.IsNullOrWhiteSpace(x.Priority) && !string.IsNullOrWhiteSpace(y.Priority))
                {
                    result = Asc ? x.Priority.CompareTo(y.Priority) : y.Priority.CompareTo(x.Priority);
                }
                else if (!string.IsNullOrWhiteSpace(x.Priority))
                {
                    result = OneSidedComparison(true);
                }
                else if (!string.IsNullOrWhiteSpace(y.Priority))
                {
                    result = OneSidedComparison(false);
                }

                if (result == 0)
                {
                    result = CompareDueDate(x, y);
                }

                if (result == 0)
                {
                    result = CompareCreatedDate(x, y);
                }
            }

            // The final tie-break by Id, in the current direction, gives a total order, so items
            // with equal keys sort the same way every time.
            if (result == 0)
            {
                result = Asc ? x.Id.CompareTo(y.Id) : y.Id.CompareTo(x.Id);
            }

            return result;
        }

        /// <summary>
        /// Returns 0 only when both due dates are equal or both are missing, which lets the caller
        /// chain the next key.
        /// </summary>
        private int CompareDueDate(WorkloadItemVM x, WorkloadItemVM y)
        {
            if (x.DueDate.HasValue && y.DueDate.HasValue)
            {
                return Asc ? x.DueDate.Value.CompareTo(y.DueDate.Value) : y.DueDate.Value.CompareTo(x.DueDate.Value);
            }
            else if (x.DueDate.HasValue)
            {
                return OneSidedComparison(true);
            }
            else if (y.DueDate.HasValue)
            {
                return OneSidedComparison(false);
            }
            return 0;
        }

        /// <summary>
        /// Follows the same rules as CompareDueDate, for CreatedDate. It is the last date
        /// tie-breaker for the scheduled, due and priority sorts.
        /// </summary>
        private int CompareCreatedDate(WorkloadItemVM x, WorkloadItemVM y)
        {
            if (x.CreatedDate.HasValue && y.CreatedDate.HasValue)
            {
                return Asc ? x.CreatedDate.Value.CompareTo(y.CreatedDate.Value) : y.CreatedDate.Value.CompareTo(x.CreatedDate.Value);
            }
            else if (x.CreatedDate.HasValue)
            {
                return OneSidedComparison(true);
            }
            else if (y.CreatedDate.HasValue)
            {
                return OneSidedComparison(false);
            }
            return 0;
        }

        /// <summary>
        /// rightEmpty means x has the value and y does not. Ascending returns 1 so y comes first,
        /// and descending returns -1 so x comes first. A missing value therefore acts as smaller
        /// than any present one.
        /// </summary>
        private int OneSidedComparison(bool rightEmpty)
        {
            if (rightEmpty)
            {
                return Asc ? 1 : -1;
            }
            else
            {
                return Asc ? -1 : 1;
            }
        }
    }
}
