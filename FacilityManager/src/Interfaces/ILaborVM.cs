/*
 * A labor entry. Its ids, work type and assigned-to id are read-only. Hours, description,
 * property, start and finish times, and the Updated flag are settable. LaborSkill can only be set,
 * and its name is read back through LaborSkillName.
 */
using System;
using FacilityManager.Models;
using FacilityManager.Utils;

namespace FacilityManager.Interfaces
{
    public interface ILaborVM
	{
		bool Updated { get; set; }
		long LaborId { get; }
		long WorkId { get; }
		long PropId { get; set; }

		PointerTypeEnum WorkType { get; }

		long LaborAssignedToId { get; }
		Skill LaborSkill { set; }
		string LaborSkillName { get; }

		string WorkDescription { get; set; }
		double LaborHours { get; set; }

		DateTime? LaborStartDateTime { get; set; }
		DateTime? LaborFinishDateTime { get; set; }
    }
}
