// Stand-in for Plugin.Media's CrossMedia (Xam.Plugin.Media), not served by any registry: the shared media
// instance, and the hook through which the device program supplies the photos a user picks.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        private static readonly Lazy<IMedia> current = new Lazy<IMedia>(() => new MediaImplementation());

        public static IMedia Current => current.Value;

        /// <summary>
        /// Set by the device program: given the most photos wanted (0 for no limit), returns the
        /// paths of the photo files the user picked, or null when the user cancels. Unset, photo
        /// picking is not supported.
        /// </summary>
        public static Func<int, Task<IEnumerable<string>>> DevicePhotoPicker { get; set; }
    }
}
