/*
 * Numeric codes for record types. The values are fixed and far from contiguous, so the numbers
 * themselves count wherever they are stored or compared.
 */
namespace FacilityManager.Utils
{
	public enum PointerTypeEnum
	{
		Property = 3,
		Unit = 4,
		WorkOrder = 25,
		Asset = 28,
		Building = 239,
		Room = 567,
		DueDiligenceProperty = 20015,
		DueDiligenceUnit = 20016,
		WOVendorProposal = 22010,
		WOVendorCafeSetup = 22011,
		CommInspection = 22012,
		CommInspectionDetail = 22013,
		PMTemplate = 22014,
		PMTemplateDetail = 22015,
		PM = 22016,
		PMDetail = 22017,
		Equipment = 22018,
		CommInspectionTemplate = 22019,
		CommInspectionTemplateDetail = 22020,
		Floor = 9001,
	}
}
