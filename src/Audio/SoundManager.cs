/*
 * Caches decoded sounds by file name and loads each one on first play. A name whose file is
 * missing is cached as null, so later plays skip it without checking the disk again. Names marked
 * as core stay through ClearSoundCache, and all other names are dropped from the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalaxyReimagined.Audio;

internal class SoundManager
{
   private readonly Dictionary<string, Sound> _LoadedSounds = new Dictionary<string, Sound>();
   private readonly List<string> _CoreSounds = new List<string>();
   public float Volume = 1.0f;

   public void LoadSound(string name, bool coreSound)
   {
      LoadSound(name, 0, coreSound);
   }

   public void LoadSound(string name, int sampleRateOverride = 0, bool coreSound = false)
   {
      if (!_LoadedSounds.ContainsKey(name))
      {
         // The null entry records that the file was missing.
         Sound sound = File.Exists(name) ? new Sound(name, sampleRateOverride) : null;
         _LoadedSounds.Add(name, sound);
      }
      if (coreSound && !_CoreSounds.Contains(name))
         _CoreSounds.Add(name);
   }

   public void ClearSoundCache()
   {
      // Copies the keys first, because removing from the dictionary while enumerating it would
      // throw.
      foreach (string toRemove in _LoadedSounds.Keys.ToArray())
      {
         if (!_CoreSounds.Contains(toRemove))
            _LoadedSounds.Remove(toRemove);
      }
   }

   public void PlaySound(string name, float volume)
   {
      PlaySound(name, 0, volume);
   }

   public void PlaySound(string name, int sampleRateOverride = 0, float volume = 1.0f)
   {
      // The sample rate override takes effect only on first load; later calls reuse the cached
      // sound.
      LoadSound(name, sampleRateOverride);
      // The master Volume scales the call's volume; for example 0.8 times 0.5 gives 0.4, clamped
      // to 0..1.
      _LoadedSounds[name]?.Play(Math.Clamp(volume * Volume, 0, 1.0f));
   }
}
