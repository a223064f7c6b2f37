/*
 * Keeps a short most-recently-used list of decoded Music objects and tracks which one is playing.
 * GetMusic moves a requested entry to the end of the list and removes entries from the front while
 * the count exceeds MaximumLoadedMusics, so the front holds the least recently used. Volume
 * changes are clamped to 0..1 and applied to the playing track at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalaxyReimagined.Audio;

internal class MusicManager
{
   private readonly List<Music> _LoadedMusic = new List<Music>();
   private Music _PlayingMusic;
   private float _Volume = 1.0f;

   public float Volume
   {
      get => _Volume;
      set
      {
         _Volume = Math.Clamp(value, 0.0f, 1.0f);
         ResetMusicVolume();
      }
   }
   public int MaximumLoadedMusics = 3;

   public void PlayMusic(string filename)
   {
      // Asking for the file that is already playing does nothing, so the track keeps its position.
      if (_PlayingMusic == null || filename != _PlayingMusic.Filename)
      {
         StopMusic();
         Music music = GetMusic(filename);
         _PlayingMusic = music;
         // A missing file leaves nothing playing, since the old track has already stopped and
         // _PlayingMusic is null.
         music?.Play(_Volume);
      }
   }

   public void LoadMusic(string filename)
   {
      Music _ = GetMusic(filename);
      // Moves the playing track back to the end, so preloading another file does not push it
      // toward eviction.
      if (_PlayingMusic != null)
      {
         _LoadedMusic.Remove(_PlayingMusic);
         _LoadedMusic.Add(_PlayingMusic);
      }
   }

   private void ResetMusicVolume()
   {
      _PlayingMusic?.ResetVolume(_Volume);
   }

   public void StopMusic()
   {
      if (_PlayingMusic != null)
      {
         _PlayingMusic.Stop();
         _PlayingMusic = null;
      }
   }

   private Music GetMusic(string filename)
   {
      // A missing file returns null and is not cached, so the file is checked again on the next
      // request.
      Music music = _LoadedMusic.FirstOrDefault(p => p.Filename == filename);
      if (music == null)
      {
         if (File.Exists(filename))
         {
            music = new Music(filename);
            _LoadedMusic.Add(music);
            // Eviction drops only list entries; an evicted track that is still playing stays
            // referenced by _PlayingMusic.
            while (_LoadedMusic.Count > MaximumLoadedMusics)
               _LoadedMusic.RemoveAt(0);
         }
         else
         {
            return null;
         }
      }
      else if (_LoadedMusic.IndexOf(music) != _LoadedMusic.Count - 1)
      {
         // Moves an existing entry to the end to mark it most recently used; the IndexOf check
         // skips the move when it is already last.
         _LoadedMusic.Remove(music);
         _LoadedMusic.Add(music);
      }
      return music;
   }
}
