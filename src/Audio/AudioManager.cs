/*
 * Holds one music manager and one sound manager, each created along with the instance.
 */
namespace GalaxyReimagined.Audio;

internal class AudioManager
{
   public readonly MusicManager Music = new MusicManager();
   public readonly SoundManager Sound = new SoundManager();

   public AudioManager()
   {
   }
}
