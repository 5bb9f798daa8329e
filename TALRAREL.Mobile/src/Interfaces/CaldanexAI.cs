/*
 * Contracts for indexing: a DAL supplies ICaldanexAI items. Each item exposes searchable text, two
 * parent type/value pairs and a modified flag.
 */
using System.Collections.Generic;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Interfaces
{
    public interface ICaldanexAIDAL
    {
        List<ICaldanexAI> GetIndexData();
    }

    public interface ICaldanexAI
    {
        long hMy { get; set; }
        string SearchableText { get; }

        string ParentType1 { get; }
        long ParentValue1 { get; }

        string ParentType2 { get; }
        long ParentValue2 { get; }

        bool IsModified { get; }
    }

}
