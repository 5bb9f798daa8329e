namespace FacilityManager.Utils
{
	/// <summary>
	/// Pass starts at 1; 0 is Unset, a detail with no result yet.
	/// </summary>
	public enum DetailResultEnum
	{
		Pass = 1,
		Fail,
		Corrected,
		NA,
		Unset = 0,
	}
}
