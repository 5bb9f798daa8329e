namespace FacilityManager.Utils
{
	/// <summary>
	/// Sort keys, numbered implicitly from 0 in the order declared.
	/// </summary>
	public enum SortByEnum
    {
		Id,
		Location,
		CreatedDate,
		ScheduledDate,
		DueDate,
		Category,
		Status,
		Priority
	}
}
