using System;
using System.Linq;
using System.Reflection;
namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Text holds one char or a string.
    /// </summary>
    public class DescriptionAttribute : Attribute
    {
        /// <summary>
        /// The description of the enum
        /// </summary>
        public object Text { get; set; }
    }

    public static class EnumsHelper
    {
        /// <summary>
        /// get an attribut of type for an enum
        /// </summary>
        public static T GetAttributeOfType<T>(this Enum enumVal) where T : System.Attribute
        {
            var type = enumVal.GetType();
            // First throws if no member has the value's name, as with an undefined or combined
            // flags value.
            var memInfo = type.GetTypeInfo().DeclaredMembers.First(x => x.Name == enumVal.ToString());
            return memInfo.GetCustomAttribute<T>();
        }

        /// <summary>
        /// get description by enum
        /// </summary>
        /// <param name="enumVal"></param>
        /// <returns></returns>
        public static string GetDescription(this Enum enumVal)
        {
            var attributeDescription = enumVal.GetAttributeOfType<DescriptionAttribute>();
            if (attributeDescription == null)
            {
                // A value with no DescriptionAttribute gives the null character.
                return "\0";
            }
            return attributeDescription.Text.ToString();
        }
    }

}
