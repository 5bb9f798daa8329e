/*
 * Chooses between the two border styles.
 */
namespace TALRAREL.Mobile.Utils
{
    public enum BorderTypes
    {
        Standard,
        TALRAREL
    }
}
