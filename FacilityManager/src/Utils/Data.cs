using System.Collections.Generic;

namespace FacilityManager.Utils
{
    /// <summary>
    /// File-extension lists and MIME lookup for attachments; extensions include the leading dot.
    /// </summary>
    public class DataFormat
    {
        public static readonly List<string> IMAGE_FORMATS = new List<string>() { ".jpg", ".jpeg", ".png", ".bmp" };
        public static readonly List<string> FILE_FORMATS = new List<string>() { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".txt" };

        private static Dictionary<string, string> mimeTypeDict = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
             { ".pdf", "application/pdf" },
             { ".doc", "application/msword" },
             { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
             { ".xls", "application/vnd.ms-excel" },
             { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
             { ".txt", "text/plain" },
             { ".jpg", "image/jpeg" },
             { ".jpeg", "image/jpeg" },
             { ".png", "image/png" },
             { ".bmp", "image/bmp" }
        };

        /// <summary>
        /// Lookup ignores case; an unknown extension yields an empty string rather than null.
        /// </summary>
        public static string GetMimeTypeFromExtension(string extension)
        {
            mimeTypeDict.TryGetValue(extension, out var mimeType);
            return mimeType ?? string.Empty;
        }

        /// <summary>
        /// A name with no extension gives an empty extension and so returns Unknown; image formats
        /// are checked before file formats.
        /// </summary>
        public static AttachmentTypeEnum GetAttachmentTypeFromFilename(string filename)
        {
            var extension = System.IO.Path.GetExtension(filename);
            if (IMAGE_FORMATS.Exists(x => string.Equals(x, extension, System.StringComparison.OrdinalIgnoreCase)))
                return AttachmentTypeEnum.Image;
            else if (FILE_FORMATS.Exists(x => string.Equals(x, extension, System.StringComparison.OrdinalIgnoreCase)))
                return AttachmentTypeEnum.File;
            else
                return AttachmentTypeEnum.Unknown;
        }
    }

    /// <summary>
    /// Orders inspection details by Order, then template rows before adhoc rows, then by ID.
    /// </summary>
    public class InspectionDetailOrderComparer : IComparer<FacilityManager.Models.InspectionDetail>
    {
        public int Compare(Models.InspectionDetail x, Models.InspectionDetail y)
        {
            if (x.Order < y.Order)
            {
                return -1;
            }
            if (x.Order > y.Order)
            {
                return 1;
            }

            // From now on, the code reflects the behavior when Online and refreshing, which currently is that the
            // Adhoc tasks show up on top of with the Template tasks while Online, and the Template tasks are updated
            // And the Adhoc tasks appended at the bottom when refreshing the list.
            if (x.CommInspectionTemplateDetailId > 0 && y.CommInspectionTemplateDetailId == 0)
            {
                return -1;
            }
            if (y.CommInspectionTemplateDetailId > 0 && x.CommInspectionTemplateDetailId == 0)
            {
                return 1;
            }

            // Two positive IDs sort ascending.
            if (x.ID > 0 && y.ID > 0)
            {
                return x.ID.CompareTo(y.ID);
            }
            // Two negative IDs sort descending, so -1 comes before -2.
            if (x.ID < 0 && y.ID < 0)
            {
                return y.ID.CompareTo(x.ID);
            }

            // Mixed signs, or a zero ID, put the non-positive ID after the positive one.
            if (x.ID <= 0)
            {
                return 1;
            }
            return -1;
        }
    }

    /// <summary>
    /// Same ordering as the inspection comparer, except template rows tie-break on EquipmentId.
    /// </summary>
    public class PMDetailOrderComparer : IComparer<FacilityManager.Models.PMDetail>
    {
        public int Compare(Models.PMDetail x, Models.PMDetail y)
        {
            if (x.Order < y.Order)
            {
                return -1;
            }
            if (x.Order > y.Order)
            {
                return 1;
            }

            // From now on, the code reflects the behavior when Online and refreshing, which currently is that the
            // Adhoc tasks show up on top of with the Template tasks while Online, and the Template tasks are updated
            // And the Adhoc tasks appended at the bottom when refreshing the list.
            if (x.PMTemplateDetailId > 0 && y.PMTemplateDetailId == 0)
            {
                return -1;
            }
            if (y.PMTemplateDetailId > 0 && x.PMTemplateDetailId == 0)
            {
                return 1;
            }

            // All elements belong to template
            if (x.PMTemplateDetailId > 0 && y.PMTemplateDetailId > 0)
            {
                // Template rows are not ordered by ID, so rows with the same equipment keep no
                // fixed order among themselves.
                return x.EquipmentId.CompareTo(y.EquipmentId);
            }

            // All elements are Adhoc
            if (x.ID > 0 && y.ID > 0)
            {
                return x.ID.CompareTo(y.ID);
            }
            if (x.ID < 0 && y.ID < 0)
            {
                return y.ID.CompareTo(x.ID);
            }

            if (x.ID <= 0)
            {
                return 1;
            }
            return -1;
        }
    }
}
