/*
 * Adds no members of its own; it carries only the base model columns.
 */
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Models
{
    public class WebServiceCalls : talrarelBaseModel
    {
    }
}
