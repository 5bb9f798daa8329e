using System;

namespace FacilityManager.Utils
{
	/// <summary>
	/// Marks a property to be skipped.
	/// </summary>
	public class SkipPropertyAttribute : Attribute
	{
	}
}
