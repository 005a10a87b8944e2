// Stand-in for the ImageCircle plug-in: an Image that the platform would draw clipped to a circle.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}
