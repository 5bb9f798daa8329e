namespace FacilityManager.Utils
{
	/// <summary>
	/// Pass starts at 1, so 0 is not a valid result.
	/// </summary>
	public enum DetailResultEnum
	{
		Pass = 1,
		Fail,
		Corrected,
		NA,
	}
}
