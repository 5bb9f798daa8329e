// Stand-in for ZXing.Net.Mobile.Forms' scan result handler type, not served by any registry.
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);
}
