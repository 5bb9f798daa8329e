/*
 * An item that can be chosen in a lookup. LookupControl shows PlaceholderLabel for each selected
 * item.
 */
using System.Collections.Generic;

namespace FacilityManager.Interfaces
{
    public interface IFMLookup
    {
        long Id { get; }
        string PlaceholderLabel { get; }
        string LookupLabel { get; }
        bool IsSelected { get; set; }
        bool Filter(List<string> searchTerms);
    }
}
