namespace FacilityManager.Utils
{
	/// <summary>
	/// Element access ids, checked by name with FMSession.CheckElementPermission(nameof(...)).
	/// </summary>
	public enum TaskPermissions
	{
		FM_WORKORDERSVIEWCLOSED,
		FM_SHOWUNASSIGNEDWORK,
	}
}
