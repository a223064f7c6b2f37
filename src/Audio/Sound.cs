/*
 * Decodes an entire Ogg Vorbis file into one 16-bit PCM SoundEffect at construction, so each Play
 * starts a new playback without decoding again. A positive sampleRateOverride replaces the file's
 * sample rate, which changes playback speed and pitch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using NVorbis;

namespace GalaxyReimagined.Audio;

internal class Sound
{
   private readonly SoundEffect _SoundEffect;
   public readonly string Filename;

   public Sound(string filename, int sampleRateOverride = 0)
   {
      Filename = filename;
      using VorbisReader reader = new VorbisReader(filename);

      int sampleRate = sampleRateOverride > 0 ? sampleRateOverride : reader.SampleRate;
      int channels = reader.Channels;
      // Counts interleaved values, frames times channels, so the whole file fits into one buffer.
      int totalSampleCount = (int)reader.TotalSamples * reader.Channels;
      float[] floatBuffer = new float[totalSampleCount];
      reader.ReadSamples(floatBuffer, 0, totalSampleCount);
      byte[] byteBuffer = FloatBufferToByteBuffer(floatBuffer);

      _SoundEffect = new SoundEffect(byteBuffer, sampleRate, channels == 1 ? AudioChannels.Mono : AudioChannels.Stereo);
   }

   public void Play(float volume)
   {
      // Plays at the given volume with no pitch shift and centred pan.
      _SoundEffect.Play(volume, 0, 0);
   }

   /// <summary>
   /// For example -1.0 scales to -32767, written as bytes 0x01 and 0x80; -32768 is never produced
   /// because of the clamp floor.
   /// </summary>
   private static byte[] FloatBufferToByteBuffer(float[] floatBuffer)
   {
      // Must use Clamp and Round to prevent distortion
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
