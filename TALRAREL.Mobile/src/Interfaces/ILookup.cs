/*
 * Shape of an item in a lookup list: an id, header and detail text, and either an image or
 * initials.
 */
namespace TALRAREL.Mobile.Interfaces
{
    public interface ILookup
    {
        long hMy { get; set; }
        string LookupHeader { get;  }
        string LookupDetail { get;  }

        byte[] ImageInBytes { get; set; }
        string Initials { get; set; }
    }
}
