/*
 * Kinds of attachment; Unknown is -1, so Any is 0.
 */
namespace FacilityManager.Utils
{
	public enum AttachmentTypeEnum
	{
		Unknown = -1,
		Any,
		Image,
		File
	}
}
