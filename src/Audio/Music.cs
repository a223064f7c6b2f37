/*
 * Decodes a whole Ogg Vorbis file into 16-bit PCM byte buffers at construction and streams them
 * through a dynamic sound instance. The Vorbis comments LOOPSTART and LOOPLENGTH split the audio
 * into an intro part, played once, and a loop part that is resubmitted each time the instance asks
 * for more data. Play queues the intro (or the loop when there is no intro) plus one loop copy, so
 * a second buffer is already waiting when the first runs out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime;
using Microsoft.Xna.Framework.Audio;
using NVorbis;

namespace GalaxyReimagined.Audio;

internal class Music
{
   private readonly DynamicSoundEffectInstance _SoundInstance;
   private readonly byte[] _IntroBuffer;
   private readonly byte[] _LoopBuffer;
   public readonly string Filename;

   public Music(string filename)
   {
      Filename = filename;
      using VorbisReader reader = new VorbisReader(filename);
      // Any channel count other than 1 is set up as stereo.
      _SoundInstance = new DynamicSoundEffectInstance(reader.SampleRate, reader.Channels == 1 ? AudioChannels.Mono : AudioChannels.Stereo);

      // Counts interleaved values, not frames; for example 1000 frames of stereo give 2000. The
      // loop tags are in frames, so they are multiplied by the channel count to match.
      int totalSampleCount = (int)reader.TotalSamples * reader.Channels;
      int loopStart = 0;
      int loopLength = -1;
      // Tag names match in any letter case; a comment without exactly one '=' is ignored, and a
      // non-numeric value makes int.Parse throw.
      foreach (string comment in reader.Comments)
      {
         string[] components = comment.Split('=');
         if (components.Length == 2)
         {
            if (components[0].ToUpperInvariant() == @"LOOPSTART")
               loopStart = int.Parse(components[1], CultureInfo.InvariantCulture) * reader.Channels;
            if (components[0].ToUpperInvariant() == @"LOOPLENGTH")
               loopLength = int.Parse(components[1], CultureInfo.InvariantCulture) * reader.Channels;
         }
      }
      // Without LOOPLENGTH the loop runs from loopStart to the end; for example 5000 values with
      // start 1000 give a loop of 4000.
      if (loopLength < 0)
         loopLength = totalSampleCount - loopStart;

      // The result is kept so that the region is ended below only if it started and is still
      // active.
      bool noGCRegion = GC.TryStartNoGCRegion(128 * 1024 * 1024); // 128 MB maximum for buffer

      // With loopStart 0 there is no intro, and _IntroBuffer stays null, which Play checks.
      if (loopStart > 0)
      {
         float[] introBuffer = new float[loopStart];
         reader.ReadSamples(introBuffer, 0, loopStart);
         _IntroBuffer = FloatBufferToByteBuffer(introBuffer);
      }

      float[] loopBuffer = new float[loopLength];
      reader.ReadSamples(loopBuffer, 0, loopLength);
      _LoopBuffer = FloatBufferToByteBuffer(loopBuffer);

      _SoundInstance.BufferNeeded += SoundInstance_BufferNeeded;

      if (noGCRegion && GCSettings.LatencyMode == GCLatencyMode.NoGCRegion)
         GC.EndNoGCRegion();
      // Forces a full collection so the temporary float arrays are reclaimed right after decoding.
      GC.Collect(2);
   }

   public void Play(float volume)
   {
      _SoundInstance.Volume = volume;
      if (_IntroBuffer != null)
         _SoundInstance.SubmitBuffer(_IntroBuffer);
      else
         _SoundInstance.SubmitBuffer(_LoopBuffer);
      _SoundInstance.SubmitBuffer(_LoopBuffer);
      _SoundInstance.Play();
   }

   public void Stop()
   {
      _SoundInstance.Stop();
   }

   public void ResetVolume(float volume)
   {
      _SoundInstance.Volume = volume;
   }

   /// <summary>
   /// Each request queues another full loop copy, so the loop part repeats until Stop.
   /// </summary>
   private void SoundInstance_BufferNeeded(object sender, EventArgs e)
   {
      _SoundInstance.SubmitBuffer(_LoopBuffer);
   }

   /// <summary>
   /// Scales each float by 32767, rounds, clamps to -32767..32767 and writes it low byte first; for
   /// example 0.5 gives 16384, written as bytes 0x00 and 0x40.
   /// </summary>
   private static byte[] FloatBufferToByteBuffer(float[] floatBuffer)
   {
      IEnumerable<short> samples = floatBuffer.Select(f => (short)Math.Clamp(Math.Round(f * short.MaxValue), short.MinValue + 1, short.MaxValue));
      byte[] byteBuffer = new byte[floatBuffer.Length * 2];
      int index = 0;
      foreach (short sample in samples)
      {
         byteBuffer[index] = (byte)(sample & 0xFF);
         byteBuffer[index + 1] = (byte)((sample & 0xFF00) >> 8);
         index += 2;
      }
      return byteBuffer;
   }
}
