// Stand-in for the shared-side surface of LibVLCSharp.Forms, which no registry here serves:
// VideoView, a Forms view holding the real LibVLCSharp MediaPlayer that draws into it.
using LibVLCSharp.Shared;
using Xamarin.Forms;

namespace LibVLCSharp.Forms.Shared
{
    public class VideoView : View
    {
        public static readonly BindableProperty MediaPlayerProperty =
            BindableProperty.Create(nameof(MediaPlayer), typeof(MediaPlayer), typeof(VideoView));

        public MediaPlayer MediaPlayer
        {
            get => (MediaPlayer)GetValue(MediaPlayerProperty);
            set => SetValue(MediaPlayerProperty, value);
        }
    }
}
