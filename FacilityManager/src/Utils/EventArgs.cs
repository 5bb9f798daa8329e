/*
 * Event payload classes that carry results between views and view models: tokens, lookup
 * selections, filters, saved notes, created or updated work orders, PMs and inspections, added ad
 * hoc tasks, saved materials, signatures and memos, batch labor updates, UDF values and updated
 * images. Most wrap the values passed to their constructor. WOCreatedEventArgs has no constructor
 * and is filled through its settable woId. DidCancel, woId, WO, PM and Inspection have setters, so
 * they can change after creation; every other property is get-only.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Interfaces;
using FacilityManager.Models;

namespace FacilityManager.Utils
{
    public class CaldanexOneEventArgs : EventArgs
    {
        public string AccessToken { get; }

        public CaldanexOneEventArgs(string token)
        {
            AccessToken = token;
        }
    }

    public class LookupEventArgs : EventArgs
    {
        /// <summary>
        /// Settable, so a receiver can still mark the lookup as cancelled after the args exist. The
        /// constructor defaults it to false.
        /// </summary>
        public bool DidCancel { get; set; }
        public IEnumerable<IFMLookup> Items { get; }

        public LookupEventArgs(IEnumerable<IFMLookup> items, bool didCancel = false)
        {
            Items = items;
            DidCancel = didCancel;
        }
    }

    public class FilterEventArgs : EventArgs
    {
        public TaskFilter Filter { get; }

        public FilterEventArgs(TaskFilter _filter)
        {
            Filter = _filter;
        }
    }

    public class NotesSavedEventArgs : EventArgs
    {
        public string Notes { get; }

        public long NewId { get; }

        public bool Added { get; }

        /// <summary>
        /// newId and added default to 0 and false, so a plain notes edit needs only the text. A new
        /// record is reported by passing both.
        /// </summary>
        public NotesSavedEventArgs(string notes, long newId = 0, bool added = false)
        {
            Notes = notes;
            NewId = newId;
            Added = added;
        }
    }

    public class WOCreatedEventArgs : EventArgs
    {
        /// <summary>
        /// With no constructor, this starts at 0 until it is set after construction.
        /// </summary>
        public long woId { get; set; }
    }

    public class WOUpdatedEventArgs : EventArgs
    {
        public WorkOrder WO { get; set; }
        public WOUpdatedEventArgs(WorkOrder wo)
        {
            WO = wo;
        }
    }

    public class PMUpdatedEventArgs : EventArgs
    {
        public PM PM { get; set; }
        public PMUpdatedEventArgs(PM pm)
        {
            PM = pm;
        }
    }

    public class InspectionUpdatedEventArgs : EventArgs
    {
        public Inspection Inspection { get; set; }
        public InspectionUpdatedEventArgs(Inspection inspection)
        {
            Inspection = inspection;
        }
    }

    public class AdhocTaskAddedEventArgs : EventArgs
    {
        public PointerTypeEnum Type { get; }
        public long Id { get; }

        /// <summary>
        /// Pairs a PointerTypeEnum value with an id, both fixed at construction.
        /// </summary>
        public AdhocTaskAddedEventArgs(PointerTypeEnum type, long id)
        {
            Type = type;
            Id = id;
        }
    }

    public class MaterialSavedEventArgs : EventArgs
    {
        public Material Material { get; }
        public MaterialSavedEventArgs(Material material)
        {
            Material = material;
        }
    }

    public class SignatureSavedEventArgs : EventArgs
    {
        public Signature Signature { get; }
        public SignatureSavedEventArgs(Signature signature)
        {
            Signature = signature;
        }
    }

    public class MemoSavedEventArgs : EventArgs
    {
        public Memos Memo { get; }
        public MemoSavedEventArgs(Memos memo)
        {
            Memo = memo;
        }
    }

    public class BatchWOLaborUpdatedEventArgs : EventArgs
    {
        public long WoID { get; }

        public List<Labor> Labors { get; }

        /// <summary>
        /// The parameter has the same name as the property, so "this." is needed to assign the
        /// property instead of the parameter itself.
        /// </summary>
        public BatchWOLaborUpdatedEventArgs(long WoID, List<Labor> labors)
        {
            this.WoID = WoID;
            Labors = labors;
        }
    }

    public class BatchPMLaborUpdatedEventArgs : EventArgs
    {
        public long PMId { get; }

        public List<PMLabor> Labors { get; }

        public BatchPMLaborUpdatedEventArgs(long PMId, List<PMLabor> labors)
        {
            this.PMId = PMId;
            Labors = labors;
        }
    }

    public class BatchInspectionLaborUpdatedEventArgs : EventArgs
    {
        public long PMId { get; }

        public List<InspectionLabor> Labors { get; }

        /// <summary>
        /// The inspection id passed in is stored in and read back through the PMId property.
        /// </summary>
        public BatchInspectionLaborUpdatedEventArgs(long InspId, List<InspectionLabor> labors)
        {
            PMId = InspId;
            Labors = labors;
        }
    }

    public class UDFUpdatedEventArgs : EventArgs
    {
        public List<string> Values { get; }

        /// <summary>
        /// Values keeps the list exactly as the sender passes it, with no copying or checks.
        /// </summary>
        public UDFUpdatedEventArgs(List<string> values)
        {
            Values = values;
        }
    }

    public class ImageUpdatedEventArgs : EventArgs
    {
        public Attachment Attachment { get; }

        public ImageUpdatedEventArgs(Attachment attachment)
        {
            Attachment = attachment;
        }
    }
}
