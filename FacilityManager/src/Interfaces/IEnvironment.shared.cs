/*
 * Carries a camera or picker result: a file name with base64 data, or several file paths when
 * IsMultiple is set.
 */
namespace FacilityManager.Interfaces
{
    public class FMCameraResult
    {
        public string FileName { get; set; }
        public string base64data { get; set; }
        public bool IsMultiple { get; set; }
        public System.Collections.Generic.List<string> FilePaths { get; set; }
    }
}
