/*
 * Maps a word to its replacement, tagged with a numeric translation type.
 */
namespace TALRAREL.Mobile.Models
{
    public class AITranslation : talrarelBaseModel
    {
        public string Word { get; set; }
        public string TranslateTo { get; set; }
        public int TranslationType { get; set; }
    }
}
